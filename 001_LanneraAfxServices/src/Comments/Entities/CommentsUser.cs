/*
 * Describes a user who can be linked to comments as creator or updater. Public name and contact
 * properties reach JSON through JavaScriptSerializer. ScriptIgnore keeps the account and password
 * fields out of that output.
 */
using System;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Comments.Entities
{
    public class CommentsUser
    {
        public long UserID { get; set; }
        public short UserStatusID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        [ScriptIgnore]
        internal string NTAccount { get; set; }
        [ScriptIgnore]
        internal bool IsPasswordExpired { get; set; }
        [ScriptIgnore]
        internal DateTime PasswordDate { get; set; }
        [ScriptIgnore]
        internal string PasswordHash { get; set; }
        [ScriptIgnore]
        internal string PasswordSalt { get; set; }
        [ScriptIgnore]
        internal string PasswordChallenge { get; set; }
        [ScriptIgnore]
        internal string PasswordQuestion { get; set; }
        [ScriptIgnore]
        internal string PasswordAnswerHash { get; set; }
        [ScriptIgnore]
        internal string PasswordAnswerSalt { get; set; }
        [ScriptIgnore]
        internal string PasswordAnswerChallenge { get; set; }
        /// <summary>
        /// These members have no ScriptIgnore but still stay out of JSON, because
        /// JavaScriptSerializer writes only public properties; making them public would expose
        /// them.
        /// </summary>
        internal long CreatedByID { get; set; }
        internal DateTime CreatedDate { get; set; }
        internal long UpdatedByID { get; set; }
        internal DateTime UpdatedDate { get; set; }
        internal Nullable<int> EntityID { get; set; }
        internal string ItemID { get; set; }
        public string KnownAs { get; set; }
        public string Cell { get; set; }
    }
}
