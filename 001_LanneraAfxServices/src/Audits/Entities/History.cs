/*
 * Holds one history entry as plain properties: source, action, description, two flags, creator and
 * creation time.
 */
namespace Lannera.Afx.Services.Audits.Entities
{
    using System;
    
    public class History
    {
        public long HistoryID { get; set; }
        public short SourceID { get; set; }
        public short ActionID { get; set; }
        public string Description { get; set; }
        public bool IsCritical { get; set; }
        public bool IsException { get; set; }
        /// <summary>
        /// Entity and item references may be null, so an entry can stand alone.
        /// </summary>
        public Nullable<int> EntityID { get; set; }
        public Nullable<long> ItemID { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
    }
}
