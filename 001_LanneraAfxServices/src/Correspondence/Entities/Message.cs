/*
 * Entity mapped to a message row, holding addressing, body, send state, retry count and audit
 * fields, with virtual navigations to its type and to its creating and updating users.
 */
namespace Lannera.Afx.Services.Correspondence.Entities
{
    using System;
    
    public class Message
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
        /// <summary>
        /// ScriptIgnore keeps the body out of JavaScriptSerializer output.
        /// CorrespondenceDatabase.GetMessageContent returns it separately, HTML-encoded unless
        /// IsHtml is set.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public string Content { get; set; }
        public bool IsHtml { get; set; }
        /// <summary>
        /// Null until the message is sent; GetMessageContent shows "Not Sent Yet" in that case.
        /// </summary>
        public Nullable<System.DateTime> SentDate { get; set; }
        public bool IsCancelled { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
        public int Retries { get; set; }
    
        public virtual MessageType MessageType { get; set; }
        public virtual MessageUser UserCreatedBy { get; set; }
        public virtual MessageUser UserUpdatedBy { get; set; }
    }
}
