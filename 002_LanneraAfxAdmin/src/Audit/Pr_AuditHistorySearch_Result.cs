/*
 * Entity Framework fills one object per row that Pr_AuditHistorySearch returns, so each property
 * name must match a column of the procedure's result.
 */
using System;

namespace Lannera.Afx.Admin.Audit
{
    /// <summary>
    /// Row shape of Pr_AuditHistorySearch: the audit view's columns with the acting user's ID.
    /// </summary>
    public class Pr_AuditHistorySearch_Result
    {
        public long HistoryID { get; set; }
        public short SourceID { get; set; }
        public string Source { get; set; }
        public short ActionID { get; set; }
        public string Action { get; set; }
        public string Description { get; set; }
        public bool IsCritical { get; set; }
        public bool IsException { get; set; }
        /// <summary>
        /// EntityID and ItemID are nullable, so a row with no entity or item reads null here.
        /// </summary>
        public Nullable<int> EntityID { get; set; }
        public Nullable<long> ItemID { get; set; }
        public long CreatedByID { get; set; }
        public string AuditUser { get; set; }
        public DateTime AuditDate { get; set; }
    }
}
