/*
 * Checks NotificationsDatabase create, read, mark-as-read and search, signing in first as the
 * creator and then as another user. It also checks that writes with no signed-in name fail without
 * throwing. Create returns a pair whose Value is error text that is empty on success, and
 * MarkAsRead returns error text that is likewise empty on success.
 */
using System;
using System.Linq;
using Lannera.Afx.Services.Notifications;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class NotificationsTests
    {
        [Fact]
        public void CreateMarkAsReadAndSearch()
        {
            string userName, readerName;
            long userID = Db.NewUser(out userName);
            long readerID = Db.NewUser(out readerName);
            long itemID = Db.NewItem();
            Db.SignIn(userName);
            var created = new NotificationsDatabase().Create(userID, 6, itemID, 2, "Look");
            Assert.Equal("", created.Value);

            var notification = new NotificationsDatabase().GetNotification(created.Key);
            Assert.Equal("Look", notification.Notification);
            Assert.Equal("Warning", notification.NotificationCategory);
            Assert.Equal(userID, notification.CreatedByID);
            // The notification belongs to userID, so the true search finds it for that user, and
            // the false search for the other user finds nothing.
            Assert.Single(new NotificationsDatabase().GetNotifications(userID, 6, itemID, true));
            Assert.Empty(new NotificationsDatabase().GetNotifications(readerID, 6, itemID, false));

            Db.SignIn(readerName);
            Assert.Equal("", new NotificationsDatabase().MarkAsRead(created.Key));

            // After the second user marks it read, the true search no longer finds it. The false
            // search does find it, with ReadByID set to the reader rather than the creator.
            Assert.Empty(new NotificationsDatabase().GetNotifications(userID, 6, itemID, true));
            Assert.Equal(readerID, new NotificationsDatabase().GetNotifications(userID, 6, itemID, false).Single().ReadByID);
        }

        [Fact]
        public void WritesWithNoSignedInUserFail()
        {
            Db.SignIn(null);
            var notifications = new NotificationsDatabase();

            // Failure shows as key -1 and the literal "Unknown error occured", not as an
            // exception.
            Assert.Equal(-1, notifications.Create(1, 6, 1, 1, "Nobody").Key);
            Assert.Equal("Unknown error occured", notifications.MarkAsRead(1));
        }
    }
}
