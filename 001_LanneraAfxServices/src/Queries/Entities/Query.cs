/*
 * Entity for one query row, mapped through QueriesContext.Queries, with its IDs, assignment,
 * completion, contact and audit fields plus navigation properties to its source, status and type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Queries.Entities
{
    public class Query
    {
        #region Properties

        public long QueryID { get; set; }

        public string QueryReference { get; set; }

        public short QueryTypeID { get; set; }

        public short QueryStatusID { get; set; }

        public short QuerySourceID { get; set; }

        /// <summary>
        /// Stored as a short, while the procedure wrappers take entity IDs as int or long.
        /// </summary>
        public short EntityID { get; set; }

        public long ItemID { get; set; }

        public short AssignedToUserRoleID { get; set; }

        public long? AssignedToUserID { get; set; }

        public DateTime? AssignedToUserDate { get; set; }

        public long? CompletedByID { get; set; }

        public DateTime? CompletedDate { get; set; }

        public string Description { get; set; }

        public string ResponseEmailAddresses { get; set; }

        public string ResponseContactNumbers { get; set; }

        public string LatestComment { get; set; }

        public long CreatedByID { get; set; }

        public DateTime CreatedDate { get; set; }

        public long UpdatedByID { get; set; }

        public DateTime UpdatedDate { get; set; }

        #endregion

        #region Child Properties

        /// <summary>
        /// Virtual so Entity Framework can lazy-load these lookups when it creates proxies.
        /// </summary>
        public virtual QuerySource QuerySource { get; set; }

        public virtual QueryStatus QueryStatus { get; set; }

        public virtual QueryType QueryType { get; set; }
        #endregion

    }
}
