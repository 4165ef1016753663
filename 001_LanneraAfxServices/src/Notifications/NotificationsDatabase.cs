/*
 * Data access for user notifications over an Entity Framework context. Writes go through stored
 * procedures and report an error string that is empty on success; reads come from a notifications
 * view or a search procedure. Each write passes the lower-cased name of the signed-in user to its
 * procedure.
 */
using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Services.Notifications.Entities;

namespace Lannera.Afx.Services.Notifications
{
    public class NotificationsDatabase : Database<NotificationsContext>
    {
        #region Constructors
        public NotificationsDatabase() : base(new NotificationsContext()) { }
        #endregion

        #region Properties
        public string UserName
        {
            get
            {
                // HttpContext.Current is null outside a web request, so reading this property
                // there throws; an anonymous request gives an empty name.
                if (HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    return HttpContext.Current.User.Identity.Name.ToLower();
                }
                else return "";
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new notification
        /// </summary>
        /// <returns></returns>
        public KeyValuePair<long, string> Create(long userID, int entityID, long itemID, short notificationCategoryID, string notification)
        {
            try
            {
                long? id = base.Context.Pr_NotificationCreate(userID, entityID, itemID, notificationCategoryID, notification, this.UserName).SingleOrDefault();

                // A null result and -1 both become (-1, "Unknown error occured"); a returned 17,
                // for example, gives (17, "").
                return id.HasValue
                    ? new KeyValuePair<long, string>(id.Value, id.Value != -1 ? string.Empty : "Unknown error occured")
                    : new KeyValuePair<long, string>(-1, "Unknown error occured");
            }
            catch (Exception ex)
            {
                // The inner exception's message is used when one exists, and the ID is -1 as on
                // the other failures.
                return new KeyValuePair<long, string>(-1, (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Marks a notification as read.
        /// </summary>
        /// <param name="notificationID"></param>
        /// <returns></returns>
        public string MarkAsRead(long notificationID)
        {
            try
            {
                // Any non-null value counts as success, whatever it is. SingleOrDefault throws if
                // the procedure returns more than one row; that exception is caught below and its
                // message returned.
                return base.Context.Pr_NotificationMarkAsRead(notificationID, this.UserName).SingleOrDefault() != null 
                    ? string.Empty 
                    : "Unknown error occured";
            }
            catch (Exception ex)
            {
                return (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>
        /// Gets a single notification
        /// </summary>
        /// <param name="notificationID"></param>
        /// <returns></returns>
        public Vw_Notifications GetNotification(long notificationID)
        {
            // Returns null when no view row has that ID.
            return base.Context.Vw_Notifications.Where(a => a.NotificationID == notificationID).FirstOrDefault();
        }

        /// <summary>
        /// Gets a list of notifications for a user, entity and item id
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="entityID"></param>
        /// <param name="itemID"></param>
        /// <param name="unreadOnly"></param>
        /// <returns></returns>
        public IEnumerable<Vw_Notifications> GetNotifications(long userID, int entityID, long itemID, bool unreadOnly)
        {
            // ToList runs the search immediately, so the results are complete before the context
            // is disposed and are not queried again on each enumeration.
            return base.Context.Pr_NotificationSearch(userID, entityID, itemID, unreadOnly).ToList();
        }
        #endregion
    }

}
