/*
 * Row shape returned by the notifications view and by Pr_NotificationSearch: notification columns
 * flattened together with the category's Description and CssClass as strings.
 */
using System;

namespace Lannera.Afx.Services.Notifications.Entities
{
    public class Vw_Notifications
    {
        public long NotificationID { get; set; }
        public short NotificationCategoryID { get; set; }
        public long UserID { get; set; }
        public Nullable<int> EntityID { get; set; }
        public Nullable<long> ItemID { get; set; }
        /// <summary>
        /// Here the text column is Notification. On the Notification entity the same data is
        /// Notification1.
        /// </summary>
        public string Notification { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long CreatedByID { get; set; }
        public Nullable<long> ReadByID { get; set; }
        public Nullable<System.DateTime> ReadDate { get; set; }
        public string NotificationCategory { get; set; }
        public string CssClass { get; set; }
    }
}
