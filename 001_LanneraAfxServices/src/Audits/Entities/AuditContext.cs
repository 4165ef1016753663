/*
 * Maps an Entity Framework database-first context for audits: it exposes the audit view as a
 * queryable set and maps the entry-writing stored procedure to a method. The connection comes from
 * the named connection string. The model is not built from code, so OnModelCreating throws instead
 * of configuring anything. Each procedure argument is wrapped in an ObjectParameter before the
 * call runs.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Lannera.Afx.Services.Audits.Entities
{
    public class AuditContext : DbContext
    {
        public AuditContext() : base("name=AuditContext") { }

        /// <summary>
        /// Throwing here stops the model from being built by convention, so the mapping has to come
        /// from the existing model named by the connection string.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder) { throw new UnintentionalCodeFirstException(); }

        public DbSet<Vw_Audits> Vw_Audits { get; set; }

        public virtual int Pr_WriteEntryByID(Nullable<long> userID, string source, string action, string description, Nullable<bool> isCritical, Nullable<bool> isException, Nullable<long> entityID, Nullable<long> itemID)
        {
            // A null argument still yields a parameter, typed but with no value, so the procedure
            // always receives all eight named parameters in the same order.
            var userIDParameter = userID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", userID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("UserID", typeof(long));

            var sourceParameter = source != null ?
                new System.Data.Entity.Core.Objects.ObjectParameter("Source", source) :
                new System.Data.Entity.Core.Objects.ObjectParameter("Source", typeof(string));

            var actionParameter = action != null ?
                new System.Data.Entity.Core.Objects.ObjectParameter("Action", action) :
                new System.Data.Entity.Core.Objects.ObjectParameter("Action", typeof(string));

            var descriptionParameter = description != null ?
                new System.Data.Entity.Core.Objects.ObjectParameter("Description", description) :
                new System.Data.Entity.Core.Objects.ObjectParameter("Description", typeof(string));

            var isCriticalParameter = isCritical.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("IsCritical", isCritical) :
                new System.Data.Entity.Core.Objects.ObjectParameter("IsCritical", typeof(bool));

            var isExceptionParameter = isException.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("IsException", isException) :
                new System.Data.Entity.Core.Objects.ObjectParameter("IsException", typeof(bool));

            var entityIDParameter = entityID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", entityID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("EntityID", typeof(long));

            var itemIDParameter = itemID.HasValue ?
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", itemID) :
                new System.Data.Entity.Core.Objects.ObjectParameter("ItemID", typeof(long));

            // Returns the count that ExecuteFunction reports for the procedure;
            // AuditsDatabase.WriteEntry ignores it.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("Pr_WriteEntryByID", userIDParameter, sourceParameter, actionParameter, descriptionParameter, isCriticalParameter, isExceptionParameter, entityIDParameter, itemIDParameter);
        }
    }
}
