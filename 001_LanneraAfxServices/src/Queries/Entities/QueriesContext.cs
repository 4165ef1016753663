/*
 * Entity Framework context for query records, bound to the QueriesContext connection string. It
 * exposes entity sets for queries, their lookup tables and a view, plus wrappers for the stored
 * procedures that create, update, change the status of, delete and search queries. Each wrapper
 * turns its arguments into ObjectParameters, sending a typed NULL for any null argument, and calls
 * the procedure through the underlying ObjectContext. Results stream from the database and can be
 * read once, so QueriesDatabase consumes them with SingleOrDefault or ToList.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;

namespace Lannera.Afx.Services.Queries.Entities
{
    public class QueriesContext : DbContext
    {
        public QueriesContext()
            : base("name=QueriesContext")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing blocks Code First model building, so the mappings for these sets and
            // procedures must come from the model referenced by the connection string.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Filtering these sets builds SQL that runs when the result is enumerated, not when the
        /// expression is written.
        /// </summary>
        public DbSet<Query> Queries { get; set; }
        public DbSet<QuerySource> QuerySources { get; set; }
        /// <summary>
        /// Singular name for a set, unlike the others; GetQueryStatuses reads it under this name.
        /// </summary>
        public DbSet<QueryStatus> QueryStatus { get; set; }
        public DbSet<QueryType> QueryTypes { get; set; }
        /// <summary>
        /// View rows carrying type, status and source descriptions next to their IDs;
        /// Pr_QuerySearch also materialises into this type.
        /// </summary>
        public DbSet<Vw_Queries> Vw_Queries { get; set; }
    
        /// <summary>
        /// Runs Pr_QueryCreate and returns a single-column result of nullable longs;
        /// QueriesDatabase.Create reads the first value as the new query ID and treats -1 or no row
        /// as failure. The caller's user name goes in as the final QueryByUserName parameter.
        /// </summary>
        public virtual ObjectResult<Nullable<long>> Pr_QueryCreate(Nullable<short> queryTypeID, Nullable<short> querySourceID, Nullable<int> entityID, Nullable<long> itemID, Nullable<short> assignedToUserRoleID, Nullable<long> assignedToUserID, Nullable<System.DateTime> assignedToUserDate, string description, string responseEmailAddresses, string responseContactNumbers, string queryByUserName)
        {
            // A null argument becomes a parameter holding only its CLR type, which reaches the
            // procedure as NULL; every argument below follows this pattern.
            var queryTypeIDParameter = queryTypeID.HasValue ?
                new ObjectParameter("QueryTypeID", queryTypeID) :
                new ObjectParameter("QueryTypeID", typeof(short));

            var querySourceIDParameter = querySourceID.HasValue ?
                new ObjectParameter("QuerySourceID", querySourceID) :
                new ObjectParameter("QuerySourceID", typeof(short));

            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));

            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));

            var assignedToUserRoleIDParameter = assignedToUserRoleID.HasValue ?
                new ObjectParameter("AssignedToUserRoleID", assignedToUserRoleID) :
                new ObjectParameter("AssignedToUserRoleID", typeof(short));

            var assignedToUserIDParameter = assignedToUserID.HasValue ?
                new ObjectParameter("AssignedToUserID", assignedToUserID) :
                new ObjectParameter("AssignedToUserID", typeof(long));

            var assignedToUserDateParameter = assignedToUserDate.HasValue ?
                new ObjectParameter("AssignedToUserDate", assignedToUserDate) :
                new ObjectParameter("AssignedToUserDate", typeof(System.DateTime));

            // Strings are tested against null only, so an empty description is passed as an empty
            // string rather than NULL.
            var descriptionParameter = description != null ?
                new ObjectParameter("Description", description) :
                new ObjectParameter("Description", typeof(string));

            var responseEmailAddressesParameter = responseEmailAddresses != null ?
                new ObjectParameter("ResponseEmailAddresses", responseEmailAddresses) :
                new ObjectParameter("ResponseEmailAddresses", typeof(string));

            var responseContactNumbersParameter = responseContactNumbers != null ?
                new ObjectParameter("ResponseContactNumbers", responseContactNumbers) :
                new ObjectParameter("ResponseContactNumbers", typeof(string));

            var queryByUserNameParameter = queryByUserName != null ?
                new ObjectParameter("QueryByUserName", queryByUserName) :
                new ObjectParameter("QueryByUserName", typeof(string));

            // The generic ExecuteFunction maps each returned row's single column to a nullable
            // long; the result can be enumerated only once.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<long>>("Pr_QueryCreate", queryTypeIDParameter, querySourceIDParameter, entityIDParameter, itemIDParameter, assignedToUserRoleIDParameter, assignedToUserIDParameter, assignedToUserDateParameter, descriptionParameter, responseEmailAddressesParameter, responseContactNumbersParameter, queryByUserNameParameter);
        }
    
        /// <summary>
        /// Runs Pr_QueryDelete for one query ID; QueriesDatabase.Delete reads the returned nullable
        /// bool, where true means success and false or no row means failure.
        /// </summary>
        public virtual ObjectResult<Nullable<bool>> Pr_QueryDelete(Nullable<long> queryID, string queryByUserName)
        {
            var queryIDParameter = queryID.HasValue ?
                new ObjectParameter("QueryID", queryID) :
                new ObjectParameter("QueryID", typeof(long));

            var queryByUserNameParameter = queryByUserName != null ?
                new ObjectParameter("QueryByUserName", queryByUserName) :
                new ObjectParameter("QueryByUserName", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_QueryDelete", queryIDParameter, queryByUserNameParameter);
        }
    
        /// <summary>
        /// Runs Pr_QueryUpdate; it takes the existing QueryID and has no EntityID or ItemID
        /// parameters, so this call cannot supply new values for those two.
        /// </summary>
        public virtual ObjectResult<Nullable<bool>> Pr_QueryUpdate(Nullable<long> queryID, Nullable<short> queryTypeID, Nullable<short> querySourceID, Nullable<short> assignedToUserRoleID, Nullable<long> assignedToUserID, Nullable<System.DateTime> assignedToUserDate, string description, string responseEmailAddresses, string responseContactNumbers, string queryByUserName)
        {
            var queryIDParameter = queryID.HasValue ?
                new ObjectParameter("QueryID", queryID) :
                new ObjectParameter("QueryID", typeof(long));

            var queryTypeIDParameter = queryTypeID.HasValue ?
                new ObjectParameter("QueryTypeID", queryTypeID) :
                new ObjectParameter("QueryTypeID", typeof(short));

            var querySourceIDParameter = querySourceID.HasValue ?
                new ObjectParameter("QuerySourceID", querySourceID) :
                new ObjectParameter("QuerySourceID", typeof(short));

            // Role, user and date may be null here; QueriesDatabase.Update passes its nullable
            // arguments straight through, so a null becomes a database NULL.
            var assignedToUserRoleIDParameter = assignedToUserRoleID.HasValue ?
                new ObjectParameter("AssignedToUserRoleID", assignedToUserRoleID) :
                new ObjectParameter("AssignedToUserRoleID", typeof(short));

            var assignedToUserIDParameter = assignedToUserID.HasValue ?
                new ObjectParameter("AssignedToUserID", assignedToUserID) :
                new ObjectParameter("AssignedToUserID", typeof(long));

            var assignedToUserDateParameter = assignedToUserDate.HasValue ?
                new ObjectParameter("AssignedToUserDate", assignedToUserDate) :
                new ObjectParameter("AssignedToUserDate", typeof(System.DateTime));

            var descriptionParameter = description != null ?
                new ObjectParameter("Description", description) :
                new ObjectParameter("Description", typeof(string));

            var responseEmailAddressesParameter = responseEmailAddresses != null ?
                new ObjectParameter("ResponseEmailAddresses", responseEmailAddresses) :
                new ObjectParameter("ResponseEmailAddresses", typeof(string));

            var responseContactNumbersParameter = responseContactNumbers != null ?
                new ObjectParameter("ResponseContactNumbers", responseContactNumbers) :
                new ObjectParameter("ResponseContactNumbers", typeof(string));

            var queryByUserNameParameter = queryByUserName != null ?
                new ObjectParameter("QueryByUserName", queryByUserName) :
                new ObjectParameter("QueryByUserName", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_QueryUpdate", queryIDParameter, queryTypeIDParameter, querySourceIDParameter, assignedToUserRoleIDParameter, assignedToUserIDParameter, assignedToUserDateParameter, descriptionParameter, responseEmailAddressesParameter, responseContactNumbersParameter, queryByUserNameParameter);
        }
    
        /// <summary>
        /// Runs Pr_QueryUpdateStatus with only the query ID, new status ID and user name, returning
        /// a single nullable bool row like the other update procedures.
        /// </summary>
        public virtual ObjectResult<Nullable<bool>> Pr_QueryUpdateStatus(Nullable<long> queryID, Nullable<short> queryStatusID, string queryByUserName)
        {
            var queryIDParameter = queryID.HasValue ?
                new ObjectParameter("QueryID", queryID) :
                new ObjectParameter("QueryID", typeof(long));

            var queryStatusIDParameter = queryStatusID.HasValue ?
                new ObjectParameter("QueryStatusID", queryStatusID) :
                new ObjectParameter("QueryStatusID", typeof(short));

            var queryByUserNameParameter = queryByUserName != null ?
                new ObjectParameter("QueryByUserName", queryByUserName) :
                new ObjectParameter("QueryByUserName", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_QueryUpdateStatus", queryIDParameter, queryStatusIDParameter, queryByUserNameParameter);
        }
    
        /// <summary>
        /// Searches queries through Pr_QuerySearch with the default merge behaviour. It first loads
        /// the Vw_Queries assembly into the metadata workspace so rows can be materialised as that
        /// type. EntityID is a long here, unlike the int used by create, and the status, role and
        /// user filters are passed as strings.
        /// </summary>
        public virtual ObjectResult<Vw_Queries> Pr_QuerySearch(Nullable<long> entityID, Nullable<long> itemID, string queryStatusID, string assignedToUserRoleID, string assignedToUserID)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Vw_Queries).Assembly);
    
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(long));

            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));

            // Empty strings are sent as empty strings, not NULL; the unfiltered GetQueries passes
            // empty strings for all three filters.
            var queryStatusIDParameter = queryStatusID != null ?
                new ObjectParameter("QueryStatusID", queryStatusID) :
                new ObjectParameter("QueryStatusID", typeof(string));

            var assignedToUserRoleIDParameter = assignedToUserRoleID != null ?
                new ObjectParameter("AssignedToUserRoleID", assignedToUserRoleID) :
                new ObjectParameter("AssignedToUserRoleID", typeof(string));

            var assignedToUserIDParameter = assignedToUserID != null ?
                new ObjectParameter("AssignedToUserID", assignedToUserID) :
                new ObjectParameter("AssignedToUserID", typeof(string));

            // Without a MergeOption argument ExecuteFunction uses AppendOnly, so Vw_Queries rows
            // already tracked by this context keep their in-memory values.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Vw_Queries>("Pr_QuerySearch", entityIDParameter, itemIDParameter, queryStatusIDParameter, assignedToUserRoleIDParameter, assignedToUserIDParameter);
        }
    
        /// <summary>
        /// Same search as the overload above but lets the caller choose the MergeOption, for
        /// example NoTracking to skip change tracking or OverwriteChanges to refresh entities
        /// already loaded.
        /// </summary>
        public virtual ObjectResult<Vw_Queries> Pr_QuerySearch(Nullable<long> entityID, Nullable<long> itemID, string queryStatusID, string assignedToUserRoleID, string assignedToUserID, MergeOption mergeOption)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Vw_Queries).Assembly);
    
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(long));

            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));

            var queryStatusIDParameter = queryStatusID != null ?
                new ObjectParameter("QueryStatusID", queryStatusID) :
                new ObjectParameter("QueryStatusID", typeof(string));

            var assignedToUserRoleIDParameter = assignedToUserRoleID != null ?
                new ObjectParameter("AssignedToUserRoleID", assignedToUserRoleID) :
                new ObjectParameter("AssignedToUserRoleID", typeof(string));

            var assignedToUserIDParameter = assignedToUserID != null ?
                new ObjectParameter("AssignedToUserID", assignedToUserID) :
                new ObjectParameter("AssignedToUserID", typeof(string));

            // The mergeOption goes before the parameters to select the ExecuteFunction overload
            // that applies it.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Vw_Queries>("Pr_QuerySearch", mergeOption, entityIDParameter, itemIDParameter, queryStatusIDParameter, assignedToUserRoleIDParameter, assignedToUserIDParameter);
        }
    }
}
