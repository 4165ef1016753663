/*
 * Represents a user as the documents model sees it, with navigation collections to documents and
 * store locations and a link to its entity. ScriptIgnore keeps the credential, audit and
 * fingerprint fields and all four collections out of JavaScriptSerializer output. A serialized
 * user therefore carries only its ID, status, names, email, cell and entity.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentsUser
    {
        /// <summary>
        /// Starts every navigation collection empty, so callers can add items without checking for
        /// null.
        /// </summary>
        public DocumentsUser()
        {
            this.Documents = new HashSet<Document>();
            this.Documents1 = new HashSet<Document>();
            this.DocumentStoreLocations = new HashSet<DocumentStoreLocation>();
            this.DocumentStoreLocations1 = new HashSet<DocumentStoreLocation>();
        }

        public long UserID { get; set; }
        public short UserStatusID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string KnownAs { get; set; }
        public string Email { get; set; }
        [ScriptIgnore]
        internal string NTAccount { get; set; }
        [ScriptIgnore]
        internal bool IsPasswordExpired { get; set; }
        [ScriptIgnore]
        internal System.DateTime PasswordDate { get; set; }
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
        [ScriptIgnore]
        internal long CreatedByID { get; set; }
        [ScriptIgnore]
        internal System.DateTime CreatedDate { get; set; }
        [ScriptIgnore]
        internal long UpdatedByID { get; set; }
        [ScriptIgnore]
        internal System.DateTime UpdatedDate { get; set; }
        [ScriptIgnore]
        internal Nullable<int> EntityID { get; set; }
        [ScriptIgnore]
        internal string ItemID { get; set; }
        public string Cell { get; set; }
        /// <summary>
        /// FingerprintTemplate stays public to other code but is left out of serialized output.
        /// </summary>
        [ScriptIgnore]
        public byte[] FingerprintTemplate { get; set; }

        /// <summary>
        /// Left out of serialized output, so a serialized user carries none of its documents or
        /// store locations.
        /// </summary>
        [ScriptIgnore]
        public virtual ICollection<Document> Documents { get; set; }
        [ScriptIgnore]
        public virtual ICollection<Document> Documents1 { get; set; }
        [ScriptIgnore]
        public virtual ICollection<DocumentStoreLocation> DocumentStoreLocations { get; set; }
        [ScriptIgnore]
        public virtual ICollection<DocumentStoreLocation> DocumentStoreLocations1 { get; set; }

        /// <summary>
        /// Entity has no ScriptIgnore, so serializing a user also serializes its entity.
        /// </summary>
        public virtual DocumentEntity Entity { get; set; }
    }
}
