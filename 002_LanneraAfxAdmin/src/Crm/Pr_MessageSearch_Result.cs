/*
 * The row shape returned by Pr_MessageSearch. It has the same columns as Message but no navigation
 * property, plus KnownAs. ExecuteFunction fills the properties by matching column names, so
 * renaming a property here without matching the procedure's output breaks the mapping.
 */
using System;

namespace Lannera.Afx.Admin.Crm
{
    public class Pr_MessageSearch_Result
    {
        public long MessageID { get; set; }
        public byte MessageTypeID { get; set; }
        public Nullable<int> EntityID { get; set; }
        public Nullable<long> ItemID { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public string Message1 { get; set; }
        public bool IsHtml { get; set; }
        public Nullable<System.DateTime> SentDate { get; set; }
        public int Retries { get; set; }
        public bool IsCancelled { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
        /// <summary>
        /// KnownAs is the only column that Message does not have.
        /// </summary>
        public string KnownAs { get; set; }
    }
}
