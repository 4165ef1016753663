using System;

namespace Lannera.Afx.Admin.Audit
{
    /// <summary>
    /// Row shape of Pr_AuditSystemLogSearch: a system log row with the acting user's name.
    /// </summary>
    public class Pr_AuditSystemLogSearch_Result
    {
        public long SystemLogID { get; set; }
        public string TableName { get; set; }
        public long TableKey { get; set; }
        public string TableOperation { get; set; }
        public long CreatedByID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
