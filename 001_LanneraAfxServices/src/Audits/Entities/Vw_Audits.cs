/*
 * Holds one row of the audit view read by AuditsDatabase.GetAudits, which matches on EntityID and
 * ItemID, filters on SourceID and ActionID, and sorts on AuditDate.
 */
using System;

namespace Lannera.Afx.Services.Audits.Entities
{
    public class Vw_Audits
    {
        public short SourceID { get; set; }
        public short ActionID { get; set; }
        public Nullable<int> EntityID { get; set; }
        public Nullable<long> ItemID { get; set; }

        public string Source { get; set; }
        public string Action { get; set; }
        public string Description { get; set; }
        public bool IsCritical { get; set; }
        public bool IsException { get; set; }
        public long HistoryID { get; set; }
        public string AuditUser { get; set; }
        public System.DateTime AuditDate { get; set; }
    }
}
