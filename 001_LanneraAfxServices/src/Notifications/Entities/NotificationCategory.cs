/*
 * Lookup entity for notification categories with description, CSS class and cancelled flag. The
 * constructor starts Notifications as an empty HashSet.
 */
using System.Collections.Generic;

namespace Lannera.Afx.Services.Notifications.Entities
{
    public class NotificationCategory
    {
        public NotificationCategory()
        {
            this.Notifications = new HashSet<Notification>();
        }
    
        public short NotificationCategoryID { get; set; }
        public string Description { get; set; }
        public string CssClass { get; set; }
        public bool IsCancelled { get; set; }
        public virtual ICollection<Notification> Notifications { get; set; }
    }
}
