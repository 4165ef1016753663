/*
 * Tests the admin audit and CRM queries against the shared database. Each test writes its own
 * rows, through the audit, comment and correspondence services or through raw SQL via Db, and then
 * reads them back through AfxAdminAuditDatabase or AfxAdminCrmDatabase. The checks cover
 * filtering, ordering, lookup limits and placeholder filling. New users and item numbers from Db
 * keep one test's rows apart from another's, and writes that record who made them are preceded by
 * Db.SignIn.
 */
using System;
using System.Linq;
using Lannera.Afx.Admin.Audit;
using Lannera.Afx.Admin.Crm;
using Lannera.Afx.Services.Audits;
using Lannera.Afx.Services.Comments;
using Lannera.Afx.Services.Correspondence;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class AdminTests
    {
        [Fact]
        public void SearchAuditHistoryNarrowsByEachFilter()
        {
            string userName;
            long userID = Db.NewUser(out userName);
            long itemID = Db.NewItem();
            var audits = new AuditsDatabase();
            // The two entries differ in source, action, description and the two flags, so each
            // filter below can single out one of them.
            audits.WriteEntry(userID, "Application", "Created", "one", true, false, 9, itemID);
            audits.WriteEntry(userID, "Service", "Deleted", "two", false, false, 9, itemID);
            var admin = new AfxAdminAuditDatabase();
            DateTime from = DateTime.Today.AddDays(-1), to = DateTime.Today.AddDays(1);

            // Results are cast to the row type before their columns are read. -1 in the first two
            // arguments and null in the two flag arguments leave those filters off, so both
            // entries come back in the order they were written.
            var all = admin.SearchAuditHistory(-1, -1, 9, itemID, null, null, userID, from, to).Cast<Pr_AuditHistorySearch_Result>().ToList();
            Assert.Equal(new[] { "one", "two" }, all.Select(r => r.Description));
            Assert.Equal("Service", all[1].Source);
            // A 3 in the first argument is expected to keep only the second entry, the one written
            // with source "Service".
            Assert.Equal("two", admin.SearchAuditHistory(3, -1, 9, itemID, null, null, userID, from, to).Cast<Pr_AuditHistorySearch_Result>().Single().Description);
            // A 3 in the second argument also keeps only "two". Here the user filter is -1, so the
            // item number alone keeps other tests' rows out.
            Assert.Equal("two", admin.SearchAuditHistory(-1, 3, 9, itemID, null, null, -1, from, to).Cast<Pr_AuditHistorySearch_Result>().Single().Description);
            // Flags true and false match only the first entry, which was written with exactly
            // those flags.
            Assert.Equal("one", admin.SearchAuditHistory(-1, -1, 9, itemID, true, false, userID, from, to).Cast<Pr_AuditHistorySearch_Result>().Single().Description);
            Assert.Empty(admin.SearchAuditHistory(-1, -1, 9, itemID, null, null, userID, to, to.AddDays(1)));
        }

        [Fact]
        public void SearchAuditSystemLogFindsTheLoggedChanges()
        {
            string userName;
            long userID = Db.NewUser(out userName);
            // Signing in is needed for comment writes to succeed, and the log records that name as
            // the creator.
            Db.SignIn(userName);
            long commentID = new CommentsDatabase().Create(9, Db.NewItem(), "logged").Key;
            new CommentsDatabase().Delete(commentID);
            var admin = new AfxAdminAuditDatabase();

            var rows = admin.SearchAuditSystemLog("crm.comments", commentID, null, null, null, null).Cast<Pr_AuditSystemLogSearch_Result>().ToList();
            Assert.Equal(new[] { "INSERT", "UPDATE" }, rows.Select(r => r.TableOperation));
            Assert.Equal(userName, rows[0].CreatedBy);
            // The operation filter is given in lower case and still matches. The new user and a
            // start of today leave that user's single insert.
            Assert.Equal(commentID, admin.SearchAuditSystemLog(null, null, "insert", userID, DateTime.Today, null).Cast<Pr_AuditSystemLogSearch_Result>().Single().TableKey);
            Assert.Empty(admin.SearchAuditSystemLog(null, commentID, "delete", null, null, null));
        }

        [Fact]
        public void AuditLookupsLeaveOutCancelledAndSortByName()
        {
            // Adds an 'Archived' action with a true flag. ON CONFLICT DO NOTHING lets the test run
            // again on the same database, and the lists below expect 'Archived' to be left out.
            Db.Scalar("INSERT INTO Audit.Actions VALUES (99, 'Archived', true) ON CONFLICT DO NOTHING");
            var admin = new AfxAdminAuditDatabase();

            Assert.Equal(new[] { "Application", "Database", "Service" }, admin.GetSources().Select(s => s.Name));
            // An argument limits the count: 2 keeps the first two names in sorted order.
            Assert.Equal(new[] { "Application", "Database" }, admin.GetSources(2).Select(s => s.Name));
            Assert.Equal(new[] { "Created", "Deleted", "Updated", "Viewed" }, admin.GetActions().Select(a => a.Name));
            Assert.Equal(new[] { "Created" }, admin.GetActions(1).Select(a => a.Name));
        }

        [Fact]
        public void CrmMessagesAndSearch()
        {
            string userName;
            Db.NewUser(out userName, "Crm ");
            long itemID = Db.NewItem();
            Db.SignIn(userName);
            var correspondence = new CorrespondenceDatabase();
            long first = correspondence.Create(9, itemID, 1, "ann@example.com", null, null, "First", "Hello", false).Key;
            long second = correspondence.Create(9, itemID, 2, "555 0100", null, null, "Second", "Hi", true).Key;
            var crm = new AfxAdminCrmDatabase();

            // Newest first, limited to two. This depends on no other test adding messages at the
            // same time, which Db's assembly attribute prevents.
            Assert.Equal(new[] { second, first }, crm.GetMessages(2).Select(m => m.MessageID));
            // A null count returns at least this message, whose body is in Message1.
            Assert.Equal("Hello", crm.GetMessages(null).Single(m => m.MessageID == first).Message1);

            // "ANN@" matches the first message's address in a different case, and the user name
            // filter matches through the creator.
            var found = crm.SearchMessages(9, itemID, userName, "ANN@", null, 0, DateTime.Today, DateTime.Today.AddDays(1)).Cast<Pr_MessageSearch_Result>().Single();
            Assert.Equal(first, found.MessageID);
            Assert.Equal((byte)1, found.MessageTypeID);
            Assert.Equal("Crm " + userName, found.KnownAs);
            // The true filter matches only the second message, which was created with its last
            // flag true.
            Assert.Equal(second, crm.SearchMessages(9, itemID, null, null, true, 0, DateTime.Today, DateTime.Today.AddDays(1)).Cast<Pr_MessageSearch_Result>().Single().MessageID);
        }

        [Fact]
        public void CrmQueryLookupsWithAndWithoutCount()
        {
            var crm = new AfxAdminCrmDatabase();

            // The test sorts the descriptions itself, because only the set of lookups is checked
            // here and not their order.
            Assert.Equal(new[] { "Complaint", "General" }, crm.GetQueryTypes().Select(t => t.Description).OrderBy(d => d));
            Assert.Single(crm.GetQueryTypes(1));
            Assert.Equal(4, crm.GetQueryStatus().Count());
            // With a count of 3, three of the four statuses are returned.
            Assert.Equal(3, crm.GetQueryStatus(3).Count());
            Assert.Equal(new[] { "Email", "Phone" }, crm.GetQuerySources().Select(s => s.Description).OrderBy(d => d));
            Assert.Single(crm.GetQuerySources(1));
        }

        [Fact]
        public void MessageTemplateTesters()
        {
            string userName;
            // The prefix contains a backslash and an ampersand, and the assertions expect both to
            // be copied into the filled text unchanged.
            long userID = Db.NewUser(out userName, @"Tester \& ");
            // The template's placeholders differ in case. The dataset script takes $1 and $2, and
            // the recipient script gets the user ID joined into its text through @p0. RETURNING
            // gives an int, so it is cast before being widened.
            long templateID = (int)Db.Scalar("INSERT INTO Crm.MessageTemplates (Description, Subject, Message, DatasetSqlScript, RecipientSqlScript) " +
                "VALUES ('t', 'For [[knownas]]', 'Dear [[KnownAs]] of entity [[entity]]', " +
                "'SELECT KnownAs, $1 AS Entity FROM Security.Users WHERE UserID = $2', " +
                "'SELECT Email FROM Security.Users WHERE UserID = ' || @p0 || ' OR UserID = 1 ORDER BY UserID') RETURNING MessageTemplateID", userID);
            var crm = new AfxAdminCrmDatabase();

            // Filling with entity 4 and the user's ID fills [[entity]] with 4 and both KnownAs
            // placeholders with the prefixed name, which shows that the placeholder names match
            // regardless of case.
            var filled = crm.MessageTemplateHtmlTester(4, userID, templateID);
            Assert.Equal(@"For Tester \& " + userName, filled.Subject);
            Assert.Equal(@"Dear Tester \& " + userName + " of entity 4", filled.Message);
            // A template ID that does not exist gives null.
            Assert.Null(new AfxAdminCrmDatabase().MessageTemplateHtmlTester(4, userID, templateID + 1000));

            // Runs the recipient script: one row per user in UserID order. The row for UserID 1 is
            // expected to have no recipient, and the rows are numbered from 1. The subject is
            // returned unfilled.
            var rows = crm.MessageTemplateSqlTester(templateID).ToList();
            Assert.Equal(new[] { null, userName + "@example.com" }, rows.Select(r => r.Recipients));
            Assert.Equal(new long?[] { 1, 2 }, rows.Select(r => r.MessageTemplateSqlTesterID));
            Assert.All(rows, r => Assert.Equal("For [[knownas]]", r.Subject));
        }
    }
}
