/*
 * Writes three audit entries for one new user and item, then reads them back through GetAudits
 * with different range arguments and sort directions. It checks the order, the filtering, and the
 * display name attached to each entry.
 */
using System.Linq;
using Lannera.Afx.Services.Audits;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class AuditsTests
    {
        [Fact]
        public void WriteEntryThenGetAuditsFiltersAndOrders()
        {
            string userName;
            long userID = Db.NewUser(out userName, "Auditor ");
            long itemID = Db.NewItem();
            var audits = new AuditsDatabase();

            audits.WriteEntry(userID, "Application", "Created", "one", false, false, 4, itemID);
            audits.WriteEntry(userID, "Application", "Updated", "two", true, false, 4, itemID);
            audits.WriteEntry(userID, "Service", "Updated", "three", false, true, 4, itemID);

            // null and -1 in the two range arguments both leave that bound unset, so all three
            // entries come back in ascending order.
            var all = audits.GetAudits(4, itemID, null, -1, "asc").ToList();
            Assert.Equal(new[] { "one", "two", "three" }, all.Select(a => a.Description));
            Assert.All(all, a => Assert.Equal("Auditor " + userName, a.AuditUser));
            // The sort text matches regardless of case: "DESC" reverses the order.
            Assert.Equal(new[] { "three", "two", "one" }, audits.GetAudits(4, itemID, -1, null, "DESC").Select(a => a.Description));
            // A sort text that is not recognised falls back to ascending order.
            Assert.Equal(new[] { "one", "two", "three" }, audits.GetAudits(4, itemID, null, null, "sideways").Select(a => a.Description));
            // A 1 in the third argument is expected to drop "three"; adding 2 in the fourth leaves
            // only "two".
            Assert.Equal(new[] { "one", "two" }, audits.GetAudits(4, itemID, 1, null, "asc").Select(a => a.Description));
            Assert.Equal(new[] { "two" }, audits.GetAudits(4, itemID, 1, 2, "asc").Select(a => a.Description));
            // The next item number has no entries, so the result is empty, not an error.
            Assert.Empty(audits.GetAudits(4, itemID + 1, null, null, "asc"));
        }
    }
}
