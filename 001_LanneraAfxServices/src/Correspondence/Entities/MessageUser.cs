/*
 * Entity for a user row that messages reference as creator and updater. It exposes name and
 * contact details publicly, while account and password fields are internal or marked ScriptIgnore.
 */
using System;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Correspondence.Entities
{
    public class MessageUser
    {
        public long UserID { get; set; }
        /// <summary>
        /// JavaScriptSerializer reads only public members, so these internal properties are left
        /// out of its output just like the ScriptIgnore ones.
        /// </summary>
        internal short UserStatusID { get; set; }
        internal int? EntityID { get; set; }
        internal string ItemID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string KnownAs { get; set; }
        public string Email { get; set; }
        internal string NTAccount { get; set; }
        public string Cell { get; set; }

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

        [ScriptIgnore]
        internal long CreatedByID { get; set; }

        [ScriptIgnore]
        internal DateTime CreatedDate { get; set; }

        [ScriptIgnore]
        internal long UpdatedByID { get; set; }

        [ScriptIgnore]
        internal DateTime UpdatedDate { get; set; }

        /// <summary>
        /// This property is public, so other assemblies can read it, but ScriptIgnore still keeps
        /// it out of serialized output.
        /// </summary>
        [ScriptIgnore]
        public byte[] FingerprintTemplate { get; set; }
    }
}
