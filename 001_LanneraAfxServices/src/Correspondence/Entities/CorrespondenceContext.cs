/*
 * Entity Framework context for the correspondence store. It exposes the message, message type,
 * template and user tables as queryable sets, and wraps four stored procedures that
 * CorrespondenceDatabase calls to create, update and delete messages and to add attachments. Each
 * wrapper turns every argument into a named ObjectParameter, runs the procedure through the
 * underlying ObjectContext and returns its result unchanged, so the caller reads success or
 * failure from the returned value. The model is not built in code; the context relies on mapping
 * metadata reached through its named connection string.
 */
namespace Lannera.Afx.Services.Correspondence.Entities
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Core.Objects;
    
    public class CorrespondenceContext : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework look up the CorrespondenceContext entry in the
        /// application's configuration file, and it throws if that entry is missing, instead of
        /// treating the text as a database name.
        /// </summary>
        public CorrespondenceContext()
            : base("name=CorrespondenceContext")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here marks the context as database-first, so the mapping must come from the
            // model metadata named in the connection string. If Entity Framework tries to build a
            // model by convention instead, for example from a plain connection string without that
            // metadata, this exception is raised.
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// CorrespondenceDatabase queries these sets directly and loads the MessageType and
        /// UserCreatedBy navigations with Include.
        /// </summary>
        public DbSet<Message> Messages { get; set; }
        public DbSet<MessageType> MessageTypes { get; set; }
        public DbSet<MessageTemplate> MessageTemplates { get; set; }
        public DbSet<MessageUser> MessageUsers { get; set; }
    
        /// <summary>
        /// Each null argument becomes a parameter that carries only its type, which sends a
        /// database null instead of leaving the parameter out. For example, calling with cC null
        /// and bCC "x" gives a CC parameter with no value and a BCC parameter holding "x".
        /// CorrespondenceDatabase.Create reads a single value with SingleOrDefault and treats null
        /// or -1 as failure.
        /// </summary>
        public virtual ObjectResult<Nullable<long>> Pr_MessageCreate(Nullable<int> entityID, Nullable<long> itemID, Nullable<byte> messageTypeID, string recipients, string cC, string bCC, string subject, string message, Nullable<bool> isHtml, string messageByUserName)
        {
            ObjectParameter entityIDParameter = entityID.HasValue ? new ObjectParameter("EntityID", entityID) : new ObjectParameter("EntityID", typeof(int));
            ObjectParameter itemIDParameter = itemID.HasValue ? new ObjectParameter("ItemID", itemID) : new ObjectParameter("ItemID", typeof(long));
            ObjectParameter messageTypeIDParameter = messageTypeID.HasValue ? new ObjectParameter("MessageTypeID", messageTypeID) : new ObjectParameter("MessageTypeID", typeof(byte));
            ObjectParameter recipientsParameter = recipients != null ? new ObjectParameter("Recipients", recipients) : new ObjectParameter("Recipients", typeof(string));
            ObjectParameter cCParameter = cC != null ? new ObjectParameter("CC", cC) : new ObjectParameter("CC", typeof(string));
            ObjectParameter bCCParameter = bCC != null ? new ObjectParameter("BCC", bCC) : new ObjectParameter("BCC", typeof(string));
            ObjectParameter subjectParameter = subject != null ? new ObjectParameter("Subject", subject) : new ObjectParameter("Subject", typeof(string));
            ObjectParameter messageParameter = message != null ? new ObjectParameter("Message", message) : new ObjectParameter("Message", typeof(string));
            ObjectParameter isHtmlParameter = isHtml.HasValue ? new ObjectParameter("IsHtml", isHtml) : new ObjectParameter("IsHtml", typeof(bool));
            ObjectParameter messageByUserNameParameter = messageByUserName != null ? new ObjectParameter("MessageByUserName", messageByUserName) : new ObjectParameter("MessageByUserName", typeof(string));
    
            // An ObjectResult can be enumerated only once, and a second pass throws, so callers
            // take the value in one pass.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<long>>("Pr_MessageCreate", entityIDParameter, itemIDParameter, messageTypeIDParameter, recipientsParameter, cCParameter, bCCParameter, subjectParameter, messageParameter, isHtmlParameter, messageByUserNameParameter);
        }
    
        /// <summary>
        /// Returns the procedure's nullable bool; CorrespondenceDatabase.Delete counts only true as
        /// success.
        /// </summary>
        public virtual ObjectResult<Nullable<bool>> Pr_MessageDelete(Nullable<long> messageID, string messageByUserName)
        {
            ObjectParameter messageIDParameter = messageID.HasValue ? new ObjectParameter("MessageID", messageID) : new ObjectParameter("MessageID", typeof(long));
            ObjectParameter messageByUserNameParameter = messageByUserName != null ? new ObjectParameter("MessageByUserName", messageByUserName) : new ObjectParameter("MessageByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_MessageDelete", messageIDParameter, messageByUserNameParameter);
        }
    
        /// <summary>
        /// The arguments are passed in the procedure's parameter order with the username last;
        /// CorrespondenceDatabase.Update treats false or null as failure.
        /// </summary>
        public virtual ObjectResult<Nullable<bool>> Pr_MessageUpdate(Nullable<long> messageID, string recipients, string cC, string bCC, string subject, string message, string messageByUserName)
        {
            ObjectParameter messageIDParameter = messageID.HasValue ? new ObjectParameter("MessageID", messageID) : new ObjectParameter("MessageID", typeof(long));
            ObjectParameter recipientsParameter = recipients != null ? new ObjectParameter("Recipients", recipients) : new ObjectParameter("Recipients", typeof(string));
            ObjectParameter cCParameter = cC != null ? new ObjectParameter("CC", cC) : new ObjectParameter("CC", typeof(string));
            ObjectParameter bCCParameter = bCC != null ? new ObjectParameter("BCC", bCC) : new ObjectParameter("BCC", typeof(string));
            ObjectParameter subjectParameter = subject != null ? new ObjectParameter("Subject", subject) : new ObjectParameter("Subject", typeof(string));
            ObjectParameter messageParameter = message != null ? new ObjectParameter("Message", message) : new ObjectParameter("Message", typeof(string));
            ObjectParameter messageByUserNameParameter = messageByUserName != null ? new ObjectParameter("MessageByUserName", messageByUserName) : new ObjectParameter("MessageByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_MessageUpdate", messageIDParameter, recipientsParameter, cCParameter, bCCParameter, subjectParameter, messageParameter, messageByUserNameParameter);
        }
    
        /// <summary>
        /// The non-generic ExecuteFunction returns a count of affected rows rather than a result
        /// set. The caller supplies size separately; it is not computed from contentBLOB.
        /// </summary>
        public virtual int Pr_MessageCreateAttachment(Nullable<long> messageID, Nullable<long> createdByID, byte[] contentBLOB, string mimeType, Nullable<long> size, string name, string ext)
        {
            ObjectParameter messageIDParameter = messageID.HasValue ? new ObjectParameter("MessageID", messageID) : new ObjectParameter("MessageID", typeof(long));
            ObjectParameter createdByIDParameter = createdByID.HasValue ? new ObjectParameter("CreatedByID", createdByID) : new ObjectParameter("CreatedByID", typeof(long));
            ObjectParameter contentBLOBParameter = contentBLOB != null ? new ObjectParameter("ContentBLOB", contentBLOB) : new ObjectParameter("ContentBLOB", typeof(byte[]));
            ObjectParameter mimeTypeParameter = mimeType != null ? new ObjectParameter("MimeType", mimeType) : new ObjectParameter("MimeType", typeof(string));
            ObjectParameter sizeParameter = size.HasValue ? new ObjectParameter("Size", size) : new ObjectParameter("Size", typeof(long));
            ObjectParameter nameParameter = name != null ? new ObjectParameter("Name", name) : new ObjectParameter("Name", typeof(string));
            ObjectParameter extParameter = ext != null ? new ObjectParameter("Ext", ext) : new ObjectParameter("Ext", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("Pr_MessageCreateAttachment", messageIDParameter, createdByIDParameter, contentBLOBParameter, mimeTypeParameter, sizeParameter, nameParameter, extParameter);
        }
    }
}
