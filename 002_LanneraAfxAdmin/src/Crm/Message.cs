/*
 * A message row from the CRM Messages set, with sender and recipient fields, subject, Message1, an
 * HTML flag, sent date, retry count, cancelled flag, and created and updated stamps.
 */
using System;

namespace Lannera.Afx.Admin.Crm
{
    public class Message
    {
        public long MessageID { get; set; }
        public byte MessageTypeID { get; set; }
        /// <summary>
        /// EntityID and ItemID are nullable here, unlike on Comment and Query.
        /// </summary>
        public Nullable<int> EntityID { get; set; }
        public Nullable<long> ItemID { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public string Message1 { get; set; }
        public bool IsHtml { get; set; }
        /// <summary>
        /// SentDate is nullable, unlike CreatedDate and UpdatedDate.
        /// </summary>
        public Nullable<System.DateTime> SentDate { get; set; }
        public int Retries { get; set; }
        public bool IsCancelled { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
    
        /// <summary>
        /// With lazy loading off in the CRM context, this stays null unless it is loaded
        /// explicitly; MessageTypeID still holds the key.
        /// </summary>
        public virtual MessageType MessageType { get; set; }
    }
}
