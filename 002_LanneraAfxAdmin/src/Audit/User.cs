using System;

namespace Lannera.Afx.Admin.Audit
{
    /// <summary>
    /// The public columns of a user row, for naming who acted.
    /// </summary>
    public class User
    {
        public long UserID { get; set; }
        public short UserStatusID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string KnownAs { get; set; }
        public string Email { get; set; }
    }
}
