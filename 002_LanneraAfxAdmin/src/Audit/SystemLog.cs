using System;

namespace Lannera.Afx.Admin.Audit
{
    /// <summary>
    /// One change recorded by the database: the table, the key of the row and the operation.
    /// </summary>
    public class SystemLog
    {
        public long SystemLogID { get; set; }
        public string TableName { get; set; }
        public long TableKey { get; set; }
        public string TableOperation { get; set; }
        public long CreatedByID { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
