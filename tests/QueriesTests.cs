/*
 * Takes a query through QueriesDatabase from creation to deletion: create, update, status change,
 * filtered search and delete. Delete leaves the row in place with Cancelled status. Writes return
 * error text that is empty on success, and Create returns a pair whose key is -1 on failure.
 * Failures are checked with no signed-in name and again with HttpContext.Current cleared.
 */
using System;
using System.Linq;
using System.Web;
using Lannera.Afx.Services.Queries;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class QueriesTests
    {
        [Fact]
        public void CreateUpdateSearchAndDeleteAQuery()
        {
            string userName;
            long userID = Db.NewUser(out userName);
            long itemID = Db.NewItem();
            Db.SignIn(userName);
            var queries = new QueriesDatabase();

            var created = queries.Create(1, 1, 7, itemID, 2, userID, DateTime.Today, "Broken", "a@example.com", "555");
            Assert.Equal("", created.Value);
            Assert.Equal("", queries.Update(created.Key, 2, 2, null, userID, DateTime.Today, "Still broken", "b@example.com", "556"));
            Assert.Equal("", queries.UpdateStatus(created.Key, (short)QueryStatusEnum.Resolved));

            var query = new QueriesDatabase().GetQuery(created.Key);
            // The reference is Q plus the ID zero-padded to seven digits: ID 42 gives Q0000042.
            // PadLeft never truncates, so a longer ID keeps all its digits.
            Assert.Equal("Q" + created.Key.ToString().PadLeft(7, '0'), query.QueryReference);
            Assert.Equal("Still broken", query.Description);
            Assert.Equal(2, query.AssignedToUserRoleID);
            // After the update and the status change to Resolved, CompletedByID is expected to be
            // the signed-in user's ID.
            Assert.Equal(userID, query.CompletedByID);

            var found = queries.GetQueries(7, itemID).Single();
            Assert.Equal("Resolved", found.QueryStatus);
            Assert.Equal("Complaint", found.QueryType);
            // Empty strings are expected to leave a filter out. The search with "1" finds nothing
            // because of its first filter alone, and the search with the next user ID because of
            // its last filter alone.
            Assert.Single(queries.GetQueries(7, itemID, "2", "2", userID.ToString()));
            Assert.Empty(queries.GetQueries(7, itemID, "1", "", ""));
            Assert.Empty(queries.GetQueries(7, itemID, "", "", (userID + 1).ToString()));

            Assert.Equal("", queries.Delete(created.Key));
            // Delete keeps the row and only sets its status to Cancelled.
            Assert.Equal((short)QueryStatusEnum.Cancelled, new QueriesDatabase().GetQuery(created.Key).QueryStatusID);
        }

        [Fact]
        public void WritesWithNoSignedInUserFail()
        {
            Db.SignIn(null);
            var queries = new QueriesDatabase();

            Assert.Equal(-1, queries.Create(1, 1, 7, 1, 2, 1, DateTime.Today, "x", null, null).Key);
            Assert.Equal("Unknown error occured", queries.UpdateStatus(1, 2));

            // Clearing HttpContext.Current removes the request context as well. Every write must
            // still report failure through its return value rather than throw.
            HttpContext.Current = null;
            Assert.Equal(-1, queries.Create(1, 1, 7, 1, 2, 1, DateTime.Today, "x", null, null).Key);
            Assert.NotEqual("", queries.Update(1, 1, 1, null, null, null, "x", null, null));
            Assert.NotEqual("", queries.UpdateStatus(1, 2));
            Assert.NotEqual("", queries.Delete(1));
        }

        [Fact]
        public void LookupsLeaveOutCancelledRows()
        {
            var queries = new QueriesDatabase();

            // The counts and descriptions are the ones expected once cancelled lookup rows are
            // left out.
            Assert.Equal(4, queries.GetQueryStatuses().Count());
            Assert.Equal(new[] { "Email", "Phone" }, queries.GetQuerySources().OrderBy(s => s.QuerySourceID).Select(s => s.Description));
            Assert.Equal(new[] { "General", "Complaint" }, queries.GetQueryTypes().OrderBy(t => t.QueryTypeID).Select(t => t.Description));
        }
    }
}
