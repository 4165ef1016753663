/*
 * Flattened query row used by the Vw_Queries set and by Pr_QuerySearch results: the Query fields
 * plus type, status and source descriptions, without the update audit fields or navigation
 * properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Queries.Entities
{
    public class Vw_Queries
    {
        #region Properties

        public long QueryID { get; set; }

        public string QueryReference { get; set; }

        public short QueryTypeID { get; set; }

        /// <summary>
        /// Text columns such as this sit beside their IDs, so search results can be shown without
        /// loading the lookup entities.
        /// </summary>
        public string QueryType { get; set; }

        public short QueryStatusID { get; set; }

        public string QueryStatus { get; set; }

        public short QuerySourceID { get; set; }

        public string QuerySource { get; set; }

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

        #endregion
    }
}
