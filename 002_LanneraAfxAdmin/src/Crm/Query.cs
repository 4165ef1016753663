/*
 * A CRM query row with a reference, the type, status and source keys with their navigation
 * properties, and EntityID and ItemID. It also holds an assigned user role and optional user,
 * completion fields, response contact fields, the latest comment and created and updated stamps.
 */
using System;

namespace Lannera.Afx.Admin.Crm
{
    public class Query
    {
        public long QueryID { get; set; }
        public string QueryReference { get; set; }
        public short QueryTypeID { get; set; }
        public short QueryStatusID { get; set; }
        public short QuerySourceID { get; set; }
        public short EntityID { get; set; }
        public long ItemID { get; set; }
        public short AssignedToUserRoleID { get; set; }
        /// <summary>
        /// The assigned user, its date and the completion fields are nullable, while
        /// AssignedToUserRoleID is not, so every row carries a role value even before a user is
        /// set.
        /// </summary>
        public Nullable<long> AssignedToUserID { get; set; }
        public Nullable<System.DateTime> AssignedToUserDate { get; set; }
        public Nullable<long> CompletedByID { get; set; }
        public Nullable<System.DateTime> CompletedDate { get; set; }
        public string Description { get; set; }
        public string ResponseEmailAddresses { get; set; }
        public string ResponseContactNumbers { get; set; }
        public string LatestComment { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
    
        /// <summary>
        /// Lazy loading is off, so these stay null unless they are included or loaded. The ID
        /// fields above still hold the keys.
        /// </summary>
        public virtual QuerySource QuerySource { get; set; }
        public virtual QueryStatus QueryStatus { get; set; }
        public virtual QueryType QueryType { get; set; }
    }
}
