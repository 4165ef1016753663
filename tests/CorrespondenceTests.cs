/*
 * Runs correspondence messages through create, update, read, render and delete, with a user signed
 * in. It checks the HTML summary built by GetMessageContent, how failed creates report their
 * reason, and the lookups for message types and templates.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using Lannera.Afx.Services.Correspondence;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class CorrespondenceTests
    {
        [Fact]
        public void CreateUpdateReadAndDeleteAMessage()
        {
            string userName;
            long userID = Db.NewUser(out userName);
            long itemID = Db.NewItem();
            Db.SignIn(userName);
            var correspondence = new CorrespondenceDatabase();

            var created = correspondence.Create(5, itemID, (byte)MessageTypeEnum.Email, "a@example.com", "c@example.com", null, "Hi", "<p>Fish & chips</p>", false);
            Assert.Equal("", created.Value);
            Assert.Equal("", correspondence.Create(5, itemID, (byte)MessageTypeEnum.Sms, "555", null, null, "Sms", "Text", true).Value);
            // The CC is cleared with "" and the third address is left null. The rendered header
            // below then has no CC line.
            Assert.Equal("", correspondence.Update(created.Key, "b@example.com", "", null, "Hello", "<p>Fish & chips</p>"));

            var message = new CorrespondenceDatabase().GetMessage(created.Key);
            Assert.Equal("Hello", message.Subject);
            Assert.Equal("Email", message.MessageType.Description);
            Assert.Equal(userID, message.UserCreatedBy.UserID);
            // The serialized message, which holds the creator's user object, must not include a
            // FingerprintTemplate member.
            Assert.DoesNotContain("FingerprintTemplate", new JavaScriptSerializer().Serialize(message));
            // The sender is taken from the signed-in user's email, which Db.NewUser sets to the
            // name at example.com.
            Assert.Equal(userName + "@example.com", message.Sender);
            var messages = correspondence.GetMessages(5, itemID).ToList();
            Assert.Equal(new[] { "Email", "Sms" }, messages.Select(m => m.MessageType.Description));
            Assert.All(messages, m => Assert.Equal(userID, m.UserCreatedBy.UserID));

            // Expected layout: To, Created Date, and Sent Date showing "Not Sent Yet" while
            // SentDate is unset, then a blank line and the body, encoded because the message was
            // created with its flag false.
            Assert.Equal("<b>To:</b> b@example.com<br /><b>Created Date:</b> " + message.CreatedDate.ToShortDateString() +
                         "<br /><b>Sent Date:</b> Not Sent Yet<br /><br />&lt;p&gt;Fish &amp; chips&lt;/p&gt;",
                correspondence.GetMessageContent(created.Key));

            correspondence.CreateAttachment(created.Key, userID, new byte[] { 1, 2, 3 }, "text/plain", 3, "a.txt", ".txt");
            // Reads the stored attachment bytes straight from the table to check they arrive
            // unchanged.
            Assert.Equal(new byte[] { 1, 2, 3 }, Db.Scalar("SELECT ContentBLOB FROM Crm.MessageAttachments WHERE MessageID = @p0 AND Name = 'a.txt'", created.Key));

            Assert.Equal("", correspondence.Delete(created.Key));
            Assert.Null(new CorrespondenceDatabase().GetMessage(created.Key));
            // A second delete of the same message returns the error text.
            Assert.Equal("Unknown error occured", correspondence.Delete(created.Key));
        }

        [Fact]
        public void MessageContentOfASentHtmlMessage()
        {
            string userName;
            Db.NewUser(out userName);
            Db.SignIn(userName);
            var correspondence = new CorrespondenceDatabase();
            // Created with its last flag true, so the body is expected in the output as markup and
            // not encoded.
            long id = correspondence.Create(5, Db.NewItem(), 1, "a@example.com", "c@example.com", null, "Hi", "<p>Hi</p>", true).Key;
            // Sets the sent date directly so that the summary shows a date instead of "Not Sent
            // Yet".
            Db.Scalar("UPDATE Crm.Messages SET SentDate = @p1 WHERE MessageID = @p0", id, new DateTime(2026, 3, 4));

            string content = correspondence.GetMessageContent(id);

            // The CC line appears only because this message keeps its CC address.
            Assert.Contains("<br /><b>CC:</b> c@example.com<br />", content);
            Assert.Contains("<b>Sent Date:</b> " + new DateTime(2026, 3, 4).ToShortDateString(), content);
            Assert.EndsWith("<br /><br /><p>Hi</p>", content);
        }

        [Fact]
        public void CreateFailsWithTheReason()
        {
            string userName;
            Db.NewUser(out userName);
            Db.SignIn(userName);
            // A message type with no row fails on a foreign key, and the database's message is
            // passed back as the Value.
            var unknownType = new CorrespondenceDatabase().Create(5, 1, 9, "a@example.com", null, null, "Hi", "Hi", false);
            Db.SignIn(null);
            // Without a signed-in user, the create fails with the general error text.
            var nobody = new CorrespondenceDatabase().Create(5, 1, 1, "a@example.com", null, null, "Hi", "Hi", false);

            Assert.Equal(-1, unknownType.Key);
            Assert.Contains("foreign key", unknownType.Value);
            Assert.Equal(-1, nobody.Key);
            Assert.Equal("Unknown error occured", nobody.Value);
        }

        [Fact]
        public void MessageTypesAndTemplates()
        {
            // A fresh GUID as the description lets the counts ignore templates written by other
            // runs.
            string tag = Guid.NewGuid().ToString();
            Db.Scalar("INSERT INTO Crm.MessageTemplates (Description, IsSystemTemplate) VALUES (@p0, false), (@p0, true)", tag);
            Db.Scalar("INSERT INTO Crm.MessageTemplates (Description, IsCancelled) VALUES (@p0, true)", tag);
            var correspondence = new CorrespondenceDatabase();

            Assert.Equal(new[] { "Email", "Sms" }, correspondence.GetMessageTypes().OrderBy(t => t.MessageTypeID).Select(t => t.Description));
            // True includes system templates, so both uncancelled rows count. The cancelled third
            // row is left out either way.
            Assert.Equal(2, correspondence.GetMessageTemplates(true).Count(t => t.Description == tag));
            // False leaves out the system template, so only one tagged row remains.
            Assert.False(correspondence.GetMessageTemplates(false).Single(t => t.Description == tag).IsSystemTemplate);
        }
    }
}
