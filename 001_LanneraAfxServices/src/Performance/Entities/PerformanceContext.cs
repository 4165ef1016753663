/*
 * Entity Framework context bound to the PerformanceContext connection string that exposes two
 * stored procedures as methods. Each method wraps its arguments in ObjectParameters, passes a
 * parameter holding only a type when an argument is null, and runs the procedure through the
 * underlying ObjectContext. Model building throws, so the context works only with a model defined
 * outside code.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;

namespace Lannera.Afx.Services.Performance.Entities
{
    public class PerformanceContext : DbContext
    {
        public PerformanceContext()
            : base("name=PerformanceContext")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building a model from these classes, so
            // the mapping must come from the model named in the connection string.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Runs Pr_PerformanceHistoryCreate and returns what the non-generic ExecuteFunction
        /// reports, the number of rows affected.
        /// </summary>
        public virtual int Pr_PerformanceHistoryCreate(Nullable<long> performanceMeasureID, Nullable<long> userID, Nullable<int> entityID, Nullable<long> itemID, Nullable<long> createdByID)
        {
            // A null argument becomes a parameter carrying only its type, so the procedure
            // receives a database NULL; the same pattern repeats for each argument below.
            var performanceMeasureIDParameter = performanceMeasureID.HasValue ?
                new ObjectParameter("PerformanceMeasureID", performanceMeasureID) :
                new ObjectParameter("PerformanceMeasureID", typeof(long));
    
            var userIDParameter = userID.HasValue ?
                new ObjectParameter("UserID", userID) :
                new ObjectParameter("UserID", typeof(long));
    
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            var createdByIDParameter = createdByID.HasValue ?
                new ObjectParameter("CreatedByID", createdByID) :
                new ObjectParameter("CreatedByID", typeof(long));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("Pr_PerformanceHistoryCreate", performanceMeasureIDParameter, userIDParameter, entityIDParameter, itemIDParameter, createdByIDParameter);
        }
    
        /// <summary>
        /// Loads the result type's assembly into the metadata workspace before executing, so rows
        /// can be materialised as Pr_PerformanceStatisticsGet_Result; the returned ObjectResult can
        /// be enumerated only once.
        /// </summary>
        public virtual ObjectResult<Pr_PerformanceStatisticsGet_Result> Pr_PerformanceStatisticsGet(Nullable<long> userID, Nullable<long> roleID, string groupBy, Nullable<System.DateTime> dateFrom, Nullable<System.DateTime> dateTo)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Pr_PerformanceStatisticsGet_Result).Assembly);
    
            var userIDParameter = userID.HasValue ?
                new ObjectParameter("UserID", userID) :
                new ObjectParameter("UserID", typeof(long));

            var roleIDParameter = roleID.HasValue ?
                new ObjectParameter("RoleID", roleID) :
                new ObjectParameter("RoleID", typeof(long));

            // Strings use a null check instead of HasValue, so an empty GroupBy is sent as an
            // empty string, not NULL.
            var groupByParameter = groupBy != null ?
                new ObjectParameter("GroupBy", groupBy) :
                new ObjectParameter("GroupBy", typeof(string));

            var dateFromParameter = dateFrom.HasValue ?
                new ObjectParameter("DateFrom", dateFrom) :
                new ObjectParameter("DateFrom", typeof(System.DateTime));

            var dateToParameter = dateTo.HasValue ?
                new ObjectParameter("DateTo", dateTo) :
                new ObjectParameter("DateTo", typeof(System.DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Pr_PerformanceStatisticsGet_Result>("Pr_PerformanceStatisticsGet", userIDParameter, roleIDParameter, groupByParameter, dateFromParameter, dateToParameter);
        }
    }
}
