/*
 * Entity for one notification sent to a user, optionally tied to an entity and item, with its
 * category and creator. ReadByID and ReadDate are nullable and are empty until a reader is
 * recorded.
 */
using System;

namespace Lannera.Afx.Services.Notifications.Entities
{
    public class Notification
    {
        public long NotificationID { get; set; }
        public short NotificationCategoryID { get; set; }
        public long UserID { get; set; }
        public Nullable<int> EntityID { get; set; }
        public Nullable<long> ItemID { get; set; }
        public string Notification1 { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public Nullable<long> ReadByID { get; set; }
        public Nullable<System.DateTime> ReadDate { get; set; }
        /// <summary>
        /// Virtual navigation to the category named by NotificationCategoryID.
        /// </summary>
        public virtual NotificationCategory NotificationCategory { get; set; }
    }
}
