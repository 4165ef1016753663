/*
 * An Entity Framework database-first context for the audit database. It exposes the audit tables
 * as DbSets and wraps two stored procedures, one that searches history records and one that
 * searches system-log records. Each wrapper first registers the assembly of its result type with
 * the metadata workspace. It then turns every optional argument into an ObjectParameter and calls
 * ExecuteFunction by the function-import name. The model comes from the mapping named by the
 * AfxAdminAuditContext connection string, not from code-first conventions.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Services.Audits.Entities;

namespace Lannera.Afx.Admin.Audit
{
    public class AfxAdminAuditContext : DbContext
    {
        /// <summary>
        /// A connection string named AfxAdminAuditContext must exist in the application
        /// configuration, and it must point at the model metadata.
        /// </summary>
        public AfxAdminAuditContext()
            : base("name=AfxAdminAuditContext")
        {
            // With lazy loading off, navigation properties such as Action.Histories are not filled
            // when accessed. They load only through Include or explicit loading.
            Configuration.LazyLoadingEnabled = false;
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here makes any attempt to build the model by code-first conventions fail.
            // That leaves the database-first mapping as the only source of table and procedure
            // mappings.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<Action> Actions { get; set; }
        public DbSet<History> Histories { get; set; }
        public DbSet<Source> Sources { get; set; }
        public DbSet<SystemLog> SystemLogs { get; set; }
        public DbSet<User> Users { get; set; }

        /// <summary>
        /// Runs Pr_AuditHistorySearch. Every filter is nullable, and a missing one reaches the
        /// procedure as a database NULL rather than being left out.
        /// </summary>
        public virtual ObjectResult<Pr_AuditHistorySearch_Result> Pr_AuditHistorySearch(Nullable<short> sourceID, Nullable<short> actionID, Nullable<int> entityID, Nullable<long> itemID, Nullable<bool> isCritical, Nullable<bool> isException, Nullable<long> createdByID, Nullable<System.DateTime> startDate, Nullable<System.DateTime> endDate)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Pr_AuditHistorySearch_Result).Assembly);
    
            // When there is no value, the parameter still needs its type, because nothing is left
            // to infer it from. For example, sourceID = null gives a SourceID parameter typed
            // short holding null, while sourceID = 3 gives SourceID = 3.
            var sourceIDParameter = sourceID.HasValue ?
                new ObjectParameter("SourceID", sourceID) :
                new ObjectParameter("SourceID", typeof(short));
    
            var actionIDParameter = actionID.HasValue ?
                new ObjectParameter("ActionID", actionID) :
                new ObjectParameter("ActionID", typeof(short));
    
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            var isCriticalParameter = isCritical.HasValue ?
                new ObjectParameter("IsCritical", isCritical) :
                new ObjectParameter("IsCritical", typeof(bool));
    
            var isExceptionParameter = isException.HasValue ?
                new ObjectParameter("IsException", isException) :
                new ObjectParameter("IsException", typeof(bool));
    
            var createdByIDParameter = createdByID.HasValue ?
                new ObjectParameter("CreatedByID", createdByID) :
                new ObjectParameter("CreatedByID", typeof(long));
    
            var startDateParameter = startDate.HasValue ?
                new ObjectParameter("StartDate", startDate) :
                new ObjectParameter("StartDate", typeof(System.DateTime));
    
            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(System.DateTime));
    
            // Parameter names must match the procedure's function import in the model; a mismatch
            // fails at run time, not at compile time.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Pr_AuditHistorySearch_Result>("Pr_AuditHistorySearch", sourceIDParameter, actionIDParameter, entityIDParameter, itemIDParameter, isCriticalParameter, isExceptionParameter, createdByIDParameter, startDateParameter, endDateParameter);
        }
    
        /// <summary>
        /// Runs Pr_AuditSystemLogSearch. The string filters are tested only against null, so an
        /// empty string is passed through as a value and not as NULL.
        /// </summary>
        public virtual ObjectResult<Pr_AuditSystemLogSearch_Result> Pr_AuditSystemLogSearch(string tableName, Nullable<long> tableKey, string tableOperation, Nullable<long> createdByID, Nullable<System.DateTime> startDate, Nullable<System.DateTime> endDate)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Pr_AuditSystemLogSearch_Result).Assembly);
    
            var tableNameParameter = tableName != null ?
                new ObjectParameter("TableName", tableName) :
                new ObjectParameter("TableName", typeof(string));
    
            var tableKeyParameter = tableKey.HasValue ?
                new ObjectParameter("TableKey", tableKey) :
                new ObjectParameter("TableKey", typeof(long));
    
            var tableOperationParameter = tableOperation != null ?
                new ObjectParameter("TableOperation", tableOperation) :
                new ObjectParameter("TableOperation", typeof(string));
    
            var createdByIDParameter = createdByID.HasValue ?
                new ObjectParameter("CreatedByID", createdByID) :
                new ObjectParameter("CreatedByID", typeof(long));
    
            var startDateParameter = startDate.HasValue ?
                new ObjectParameter("StartDate", startDate) :
                new ObjectParameter("StartDate", typeof(System.DateTime));
    
            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(System.DateTime));
    
            // The result is not buffered: the ObjectResult reads from an open data reader and can
            // be enumerated only once.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Pr_AuditSystemLogSearch_Result>("Pr_AuditSystemLogSearch", tableNameParameter, tableKeyParameter, tableOperationParameter, createdByIDParameter, startDateParameter, endDateParameter);
        }
    }
}
