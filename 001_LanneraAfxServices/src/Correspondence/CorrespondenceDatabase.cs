using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Services.Correspondence.Entities;

namespace Lannera.Afx.Services.Correspondence
{
    /// <summary>
    /// Data access for messages, templates and types, built on CorrespondenceContext. Writes go
    /// through stored procedures and are stamped with the current web user's name.
    /// </summary>
    public class CorrespondenceDatabase : Database<CorrespondenceContext>
    {
        #region Constructors
        public CorrespondenceDatabase() : base(new CorrespondenceContext()) { }
        #endregion

        #region Properties
        /// <summary>
        /// Lower-cased identity name of the signed-in web user, or an empty string for anonymous
        /// requests. It is passed to every write procedure as MessageByUserName.
        /// </summary>
        public string UserName
        {
            get
            {
                if (HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    return HttpContext.Current.User.Identity.Name.ToLower();
                }
                else return "";
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new message
        /// </summary>
        /// <param name="entityID"></param>
        /// <param name="itemID"></param>
        /// <param name="messageTypeID"></param>
        /// <param name="recipients"></param>
        /// <param name="cc"></param>
        /// <param name="bcc"></param>
        /// <param name="subject"></param>
        /// <param name="message"></param>
        /// <param name="isHtml"></param>
        /// <returns></returns>
        public KeyValuePair<long, string> Create(int entityID, long itemID, byte messageTypeID, string recipients, string cc, string bcc, string subject, string message, bool isHtml)
        {
            try
            {
                // The procedure returns one nullable id. A null result or -1 is treated as
                // failure.
                long? id = base.Context.Pr_MessageCreate(entityID, itemID, messageTypeID, recipients, cc, bcc, subject, message, isHtml, this.UserName).SingleOrDefault();

                return id.HasValue
                    ? new KeyValuePair<long, string>(id.Value, id.Value != -1 ? string.Empty : "Unknown error occured")
                    : new KeyValuePair<long, string>(-1, "Unknown error occured");
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. Only the innermost message one level down is kept,
                // because Entity Framework usually wraps the SQL error in an outer exception.
                return new KeyValuePair<long, string>(-1, (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Updates an existing message
        /// </summary>
        /// <param name="messageID"></param>
        /// <param name="recipients"></param>
        /// <param name="cc"></param>
        /// <param name="bcc"></param>
        /// <param name="subject"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public string Update(long messageID, string recipients, string cc, string bcc, string subject, string message)
        {
            try
            {
                bool? ok = base.Context.Pr_MessageUpdate(messageID, recipients, cc, bcc, subject, message, this.UserName).SingleOrDefault();
                return ok.HasValue ? (ok.Value ? string.Empty : "Unknown error occured") : "Unknown error occured";
            }
            catch (Exception ex)
            {
                return (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>
        /// Deletes an existing message
        /// </summary>
        /// <param name="messageID"></param>
        /// <returns></returns>
        public string Delete(long messageID)
        {
            try
            {
                bool? ok = base.Context.Pr_MessageDelete(messageID, this.UserName).SingleOrDefault();
                return ok.HasValue ? (ok.Value ? string.Empty : "Unknown error occured") : "Unknown error occured";
            }
            catch (Exception ex)
            {
                return (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>
        /// Gets a single message
        /// </summary>
        /// <param name="messageID"></param>
        /// <returns></returns>
        public Message GetMessage(long messageID)
        {
            // Cancelled messages are excluded here, so a cancelled id returns null.
            return base.Context.Messages.Include("MessageType").Include("UserCreatedBy").Where(a => a.MessageID == messageID && a.IsCancelled == false).FirstOrDefault();
        }

        /// <summary>
        /// Gets a list of messages for an entity and item id
        /// </summary>
        /// <param name="entityID"></param>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public IEnumerable<Message> GetMessages(int entityID, long itemID)
        {
            // This does not filter on IsCancelled, unlike GetMessage. The query is deferred, so it
            // runs only when enumerated and needs the context still alive then.
            return base.Context.Messages.Include("MessageType").Include("UserCreatedBy").OrderBy(a => a.CreatedDate).Where(q => q.EntityID == entityID && q.ItemID == itemID);
        }

        /// <summary>
        /// gets a list of different message types
        /// </summary>
        /// <returns></returns>
        public IEnumerable<MessageType> GetMessageTypes()
        {
            // The query is deferred and runs against the context when enumerated.
            return base.Context.MessageTypes.Select(q => q);
        }

        /// <summary>
        /// Gets a list of message templates
        /// </summary>
        /// <returns></returns>
        public IEnumerable<MessageTemplate> GetMessageTemplates(bool includeSystemTemplates)
        {
            // System templates are included only on request; cancelled templates are always
            // excluded.
            if (includeSystemTemplates)
            {
                return base.Context.MessageTemplates.Where(q => q.IsCancelled == false);
            }
            else
            {
                return base.Context.MessageTemplates.Where(q => q.IsCancelled == false && q.IsSystemTemplate == false);
            }
        }

        /// <summary>
        /// Gets the content of a message
        /// </summary>
        /// <returns></returns>
        public string GetMessageContent(long messageID)
        {
            List<Message> messages;

            messages = base.Context.Messages.Where(m => m.MessageID == messageID).ToList();
            
            // DateTime(1,1,1) equals DateTime.MinValue and marks "not sent" in the text below.
            DateTime sentDate = new DateTime(1,1,1);

            if (messages[0].SentDate != null)
            {
                sentDate = messages[0].SentDate.Value;
            }

            // Recipients and CC are HTML-encoded, and the CC line appears only when CC is
            // non-empty. BCC is never shown. Dates use the current culture's short date format.
            string message = "<b>To:</b> " + HttpUtility.HtmlEncode(messages[0].Recipients) + ((messages[0].CC != null ? (messages[0].CC.Length > 0 ? "<br /><b>CC:</b> " + HttpUtility.HtmlEncode(messages[0].CC) : "") : ""))
                + "<br /><b>Created Date:</b> " + messages[0].CreatedDate.ToShortDateString() 
                + (sentDate != new DateTime(1,1,1) ? "<br /><b>Sent Date:</b> " + sentDate.ToShortDateString() : "<br /><b>Sent Date:</b> Not Sent Yet")
                + "<br /><br />" + (messages[0].IsHtml ? messages[0].Content : HttpUtility.HtmlEncode(messages[0].Content));
            return message;
        }

        /// <summary>
        /// Creates an attachment for an existing message.
        /// </summary>
        /// <param name="messageID">ID of the message</param>
        /// <param name="createdByID">ID of the creating user</param>
        /// <param name="content">BLOB of content</param>
        /// <param name="mimeType">MIME type of the content</param>
        /// <param name="size">Size of the content in bytes</param>
        /// <param name="name">Name of the file</param>
        /// <param name="ext">the extension of the file</param>
        public void CreateAttachment(long messageID, long createdByID, byte[] content, string mimeType, long size, string name, string ext)
        {
            base.Context.Pr_MessageCreateAttachment(messageID, createdByID, content, mimeType, size, name, ext);
        }
        #endregion
    }

}
