/*
 * Checks that SecurityDatabase.GetUsers leaves out user ID 1, includes a new user under its
 * KnownAs, and returns users sorted by KnownAs. It also checks that a fingerprint template written
 * with raw SQL comes back byte for byte.
 */
using System.Linq;
using Lannera.Afx.Services.Security;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void UsersAndFingerprintTemplates()
        {
            string name;
            long userID = Db.NewUser(out name, "Zz ");
            Db.Scalar("UPDATE Security.Users SET FingerprintTemplate = @p1 WHERE UserID = @p0", userID, new byte[] { 9, 8 });
            var security = new SecurityDatabase();

            var users = security.GetUsers().ToList();
            Assert.DoesNotContain(users, u => u.UserID == 1);
            Assert.Contains(users, u => u.UserID == userID && u.KnownAs == "Zz " + name);
            // The expected order is an ordinal sort, so it goes by character code, with uppercase
            // before lowercase: "Zz" sorts before "ab".
            Assert.Equal(users.Select(u => u.KnownAs).OrderBy(k => k, System.StringComparer.Ordinal), users.Select(u => u.KnownAs));
            Assert.Equal(new byte[] { 9, 8 }, security.GetUserFingerprintTemplates().Single(t => t.UserID == userID).FingerPrintTemplate);
        }
    }
}
