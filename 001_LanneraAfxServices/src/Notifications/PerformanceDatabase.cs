/*
 * Data access over PerformanceContext, though it is declared in the Notifications namespace. It
 * exposes the current user's lower-cased name and one method that runs the performance-statistics
 * procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannera.Afx.Services.Performance.Entities;
using System.Web;

namespace Lannera.Afx.Services.Notifications
{
    public class PerformanceDatabase : Afx.ComponentModel.Database<PerformanceContext>
    {
        public PerformanceDatabase() : base(new PerformanceContext())
        {
        }

        #region Properties
        /// <summary>
        /// The authenticated user's name in lower case, or an empty string for anonymous requests;
        /// this is the same rule as in FormsDatabase.
        /// </summary>
        public string UserName
        {
            get
            {
                return ((HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated) ? HttpContext.Current.User.Identity.Name.ToLower() : "");
            }
        }
        #endregion


        #region Public Methods
        #region Performance Statistics
        /// <summary>
        /// ToList reads every row before returning, so the procedure has finished and its results
        /// are in memory when the caller gets the list. The arguments are passed through unchanged.
        /// </summary>
        public List<Pr_PerformanceStatisticsGet_Result> GetPerformanceStatistics(long userID, long roleID, string groupBy, DateTime dateFrom, DateTime dateTo)
        {
            return Context.Pr_PerformanceStatisticsGet(userID, roleID, groupBy, dateFrom, dateTo).ToList();
        }
        #endregion
        #endregion
    }
}
