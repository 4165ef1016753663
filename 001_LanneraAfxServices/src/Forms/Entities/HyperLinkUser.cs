/*
 * User row that HyperLink references as its creator and as its updater, carrying names, contact
 * details, credentials and audit columns. ScriptIgnore keeps the password hash, salt, challenge,
 * question and answer values and the fingerprint template out of JavaScriptSerializer output. A
 * serialized link therefore shows only the remaining user columns. The two link collections are
 * ignored as well, which stops a link, its user and that user's links from forming a cycle.
 */
namespace Lannera.Afx.Services.Forms.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    
    public class HyperLinkUser
    {
        public HyperLinkUser()
        {
            this.HyperLinksCreatedBy = new HashSet<HyperLink>();
            this.HyperLinksUpdatedBy = new HashSet<HyperLink>();
        }
    
        public long UserID { get; set; }
        public short UserStatusID { get; set; }
        public Nullable<int> EntityID { get; set; }
        /// <summary>
        /// ItemID is a string here while HyperLink.ItemID is a long, so comparing the two needs a
        /// conversion.
        /// </summary>
        public string ItemID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string KnownAs { get; set; }
        public string Email { get; set; }
        public string NTAccount { get; set; }
        public string Cell { get; set; }
        public bool IsPasswordExpired { get; set; }
        public System.DateTime PasswordDate { get; set; }
        [ScriptIgnore]
        public string PasswordHash { get; set; }
        [ScriptIgnore]
        public string PasswordSalt { get; set; }
        [ScriptIgnore]
        public string PasswordChallenge { get; set; }
        [ScriptIgnore]
        public string PasswordQuestion { get; set; }
        [ScriptIgnore]
        public string PasswordAnswerHash { get; set; }
        [ScriptIgnore]
        public string PasswordAnswerSalt { get; set; }
        [ScriptIgnore]
        public string PasswordAnswerChallenge { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
        [ScriptIgnore]
        public byte[] FingerprintTemplate { get; set; }
    
        [ScriptIgnore]
        public virtual ICollection<HyperLink> HyperLinksCreatedBy { get; set; }
        [ScriptIgnore]
        public virtual ICollection<HyperLink> HyperLinksUpdatedBy { get; set; }
    }
}
