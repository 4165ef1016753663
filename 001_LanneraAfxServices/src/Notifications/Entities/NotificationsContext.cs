/*
 * Entity Framework context for notifications. It exposes the notification view, the categories and
 * the notifications table as sets, and wraps three stored procedures. Each wrapper turns its
 * arguments into ObjectParameters and runs the procedure through the underlying ObjectContext by
 * function-import name. Null arguments become typed null parameters. The search procedure returns
 * Vw_Notifications rows; its second overload also takes a MergeOption, which controls how returned
 * rows are merged with entities the context already tracks.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Lannera.Afx.Services.Notifications.Entities
{
    public class NotificationsContext : DbContext
    {
        /// <summary>
        /// The "name=" form reads the NotificationsContext connection string from configuration and
        /// throws if it is missing, rather than treating the text as a database name.
        /// </summary>
        public NotificationsContext() : base("name=NotificationsContext")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing stops Entity Framework from building the model by Code First conventions.
            // The model must come from the mapping referenced by the connection string.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<Vw_Notifications> Vw_Notifications { get; set; }
        public DbSet<NotificationCategory> NotificationCategories { get; set; }
        public DbSet<Notification> Notifications { get; set; }
    
        /// <summary>
        /// Creates a notification. The result holds nullable long values produced by the procedure,
        /// and nothing runs against the database until this method is called.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<Nullable<long>> Pr_NotificationCreate(Nullable<long> userID, Nullable<int> entityID, Nullable<long> itemID, Nullable<short> notificationCategoryID, string notification, string notificationCreatedByUserName)
        {
            // When a value is missing, the parameter is built from its type alone, so the
            // procedure gets a typed database null instead of a parameter with no type. Every
            // parameter below follows this pattern. Parameter names must match those of the mapped
            // function import.
            var userIDParameter = userID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", userID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", typeof(long));
    
            var entityIDParameter = entityID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", entityID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", itemID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", typeof(long));
    
            var notificationCategoryIDParameter = notificationCategoryID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationCategoryID", notificationCategoryID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationCategoryID", typeof(short));
    
            // For strings the test is null, not HasValue, so an empty string is still sent as a
            // value.
            var notificationParameter = notification != null ?
                new System.Data.Entity.Core.Objects.ObjectParameter("Notification", notification) :
                new System.Data.Entity.Core.Objects.ObjectParameter("Notification", typeof(string));
    
            var notificationCreatedByUserNameParameter = notificationCreatedByUserName != null ?
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationCreatedByUserName", notificationCreatedByUserName) :
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationCreatedByUserName", typeof(string));
    
            // The function-import name must match the mapping exactly. A mismatch fails at call
            // time, not at compile time.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<long>>("Pr_NotificationCreate", userIDParameter, entityIDParameter, itemIDParameter, notificationCategoryIDParameter, notificationParameter, notificationCreatedByUserNameParameter);
        }
    
        /// <summary>
        /// Records the given user name as the reader of the notification. Its nullable long result
        /// is passed back to the caller unread.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<Nullable<long>> Pr_NotificationMarkAsRead(Nullable<long> notificationID, string notificationReadByUserName)
        {
            var notificationIDParameter = notificationID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationID", notificationID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationID", typeof(long));
    
            var notificationReadByUserNameParameter = notificationReadByUserName != null ?
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationReadByUserName", notificationReadByUserName) :
                new System.Data.Entity.Core.Objects.ObjectParameter("NotificationReadByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<long>>("Pr_NotificationMarkAsRead", notificationIDParameter, notificationReadByUserNameParameter);
        }
    
        /// <summary>
        /// Searches notifications with the default merge option. Each filter argument may be null
        /// and is then sent as a typed database null.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<Vw_Notifications> Pr_NotificationSearch(Nullable<long> userID, Nullable<int> entityID, Nullable<long> itemID, Nullable<bool> unreadOnly)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Vw_Notifications).Assembly);
    
            var userIDParameter = userID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", userID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", typeof(long));
    
            var entityIDParameter = entityID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", entityID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", itemID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", typeof(long));
    
            var unreadOnlyParameter = unreadOnly.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("UnreadOnly", unreadOnly) :
                new System.Data.Entity.Core.Objects.ObjectParameter("UnreadOnly", typeof(bool));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Vw_Notifications>("Pr_NotificationSearch", userIDParameter, entityIDParameter, itemIDParameter, unreadOnlyParameter);
        }
    
        /// <summary>
        /// Same as the overload above, plus a MergeOption. For example, MergeOption.NoTracking
        /// returns rows the context does not track.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<Vw_Notifications> Pr_NotificationSearch(Nullable<long> userID, Nullable<int> entityID, Nullable<long> itemID, Nullable<bool> unreadOnly, System.Data.Entity.Core.Objects.MergeOption mergeOption)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Vw_Notifications).Assembly);
    
            var userIDParameter = userID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", userID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", typeof(long));
    
            var entityIDParameter = entityID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", entityID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", itemID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", typeof(long));
    
            var unreadOnlyParameter = unreadOnly.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("UnreadOnly", unreadOnly) :
                new System.Data.Entity.Core.Objects.ObjectParameter("UnreadOnly", typeof(bool));
    
            // mergeOption goes before the parameters here; this is the ExecuteFunction overload
            // that accepts it.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Vw_Notifications>("Pr_NotificationSearch", mergeOption, userIDParameter, entityIDParameter, itemIDParameter, unreadOnlyParameter);
        }
    }
}
