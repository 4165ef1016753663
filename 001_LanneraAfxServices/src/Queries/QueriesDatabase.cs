/*
 * Service layer over QueriesContext that creates, updates, changes the status of and deletes
 * queries through stored procedures, and reads queries and their lookup lists. Write methods catch
 * every exception and report failure in their return value: an empty string means success, and
 * Create pairs the new ID with a message. The current web user's lowercased name goes with each
 * write; it is read inside the try, so without an HttpContext the write fails with that
 * exception's message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Linq;

using Lannera.Afx.ComponentModel;
using Lannera.Afx.Services.Queries.Entities;
using System.Web;

namespace Lannera.Afx.Services.Queries
{
    public class QueriesDatabase : Database<QueriesContext>
    {
        #region Properties

        /// <summary>
        /// Empty when there is no authenticated user; HttpContext.Current must be non-null,
        /// otherwise reading it throws.
        /// </summary>
        public string UserName
        {
            get
            {
                string userName = "";
                if (HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated)
                { userName = HttpContext.Current.User.Identity.Name.ToLower(); }

                return userName;
            }
        }

        #endregion
        
        #region Constructors

        public QueriesDatabase() : base(new QueriesContext()) { }
        #endregion
        
        #region Methods

        /// <summary>
        /// Returns (queryID, "") on success, so a returned 42 becomes (42, ""). A null value, no
        /// row or a returned ID of -1 gives (-1, "Unknown error occured"), and an exception gives
        /// (-1, its message).
        /// </summary>
        public KeyValuePair<long, string> Create(short queryTypeID, short querySourceID, int entityID, long itemID, short assignedToUserRoleID, long assignedToUserID, DateTime assignedToUserDate, string description, string responseEmailAddress, string responseContactAddress)
        {
            KeyValuePair<long, string> result;

            try
            {
                // SingleOrDefault also throws if the procedure yields more than one row, and the
                // catch turns that into (-1, that message).
                long? queryID = base.Context.Pr_QueryCreate(queryTypeID, querySourceID, entityID, itemID, assignedToUserRoleID, assignedToUserID, assignedToUserDate, description, responseEmailAddress, responseContactAddress, UserName).SingleOrDefault();
                result = (queryID != null) ? new KeyValuePair<long, string>(queryID.Value, queryID.Value != -1 ? string.Empty : "Unknown error occured") : new KeyValuePair<long, string>(-1, "Unknown error occured");
            }
            catch (Exception ex)
            {
                // Failures are returned in the result rather than thrown. The message is taken
                // from the inner exception where there is one.
                result = new KeyValuePair<long, string>(-1, (ex.InnerException ?? ex).Message);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string when the procedure reports true; false or no row yields "Unknown
        /// error occured", and an exception yields the inner exception's message if there is one,
        /// else its own.
        /// </summary>
        public string Update(long queryID, short queryTypeID, short querySourceID, short? assignedToUserRoleID, long? assignedToUserID, DateTime? assignedToUserDate, string description, string responseEmailAddresses, string responseContactNumbers)
        {
            string result;

            try
            {
                bool? returnValue = base.Context.Pr_QueryUpdate(queryID, queryTypeID, querySourceID, assignedToUserRoleID, assignedToUserID, assignedToUserDate, description, responseEmailAddresses, responseContactNumbers, UserName).SingleOrDefault();
                result = (returnValue != null) ? (returnValue.Value ? string.Empty : "Unknown error occured") : "Unknown error occured";
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
            }

            return result;
        }

        /// <summary>
        /// Follows Update's convention: an empty string on true, a fixed message on false or no
        /// row, the exception message on failure.
        /// </summary>
        public string UpdateStatus(long queryID, short queryStatusID)
        {
            string result;

            try
            {
                bool? returnValue = base.Context.Pr_QueryUpdateStatus(queryID, queryStatusID, UserName).SingleOrDefault();
                result = (returnValue != null) ? (returnValue.Value ? string.Empty : "Unknown error occured") : "Unknown error occured";
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
            }

            return result;
        }

        /// <summary>
        /// Same convention as Update, passing the current user name along with the ID.
        /// </summary>
        public string Delete(long queryID)
        {
            string result;

            try
            {
                bool? returnValue = base.Context.Pr_QueryDelete(queryID, UserName).SingleOrDefault();
                result = (returnValue != null) ? (returnValue.Value ? string.Empty : "Unknown error occured") : "Unknown error occured";
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
            }

            return result;
        }

        public Query GetQuery(long queryID)
        {
            // Returns null when no row matches.
            return base.Context.Queries.Where(q => q.QueryID == queryID).FirstOrDefault();
        }

        public IEnumerable<Vw_Queries> GetQueries(int entityID, long itemID)
        {
            // Sends empty strings, not nulls, for the three filters, so the procedure receives
            // empty strings rather than NULL.
            return GetQueries(entityID, itemID, "", "", "").ToList();
        }

        public IEnumerable<Vw_Queries> GetQueries(int entityID, long itemID, string queryStatus, string assignedToUserRoleID, string assignedToUserID)
        {
            // ToList reads the single-use ObjectResult at once, so the returned list can be
            // enumerated repeatedly and after the context is gone.
            return base.Context.Pr_QuerySearch(entityID, itemID, queryStatus, assignedToUserRoleID, assignedToUserID).ToList();
        }

        /// <summary>
        /// Returns a deferred query: SQL runs on enumeration, so the context must still be alive
        /// then, and each enumeration queries again.
        /// </summary>
        public IEnumerable<QueryStatus> GetQueryStatuses()
        {
            return base.Context.QueryStatus.Where(q => !q.IsCancelled);
        }

        public IEnumerable<QuerySource> GetQuerySources()
        {
            return base.Context.QuerySources.Where(q => !q.IsCancelled);
        }

        public IEnumerable<QueryType> GetQueryTypes()
        {
            return base.Context.QueryTypes.Where(q => !q.IsCancelled);
        }

        #endregion
    }
}
