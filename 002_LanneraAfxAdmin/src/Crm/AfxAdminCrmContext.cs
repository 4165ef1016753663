/*
 * An Entity Framework database-first context for the CRM tables: comments, messages, templates and
 * queries with their lookups. It also wraps three stored procedures: a template SQL tester, a
 * template tester that returns MessageTemplate rows, and a message search. Each wrapper registers
 * its result type's assembly with the metadata workspace and converts optional arguments to
 * ObjectParameters, sending a typed NULL when an argument is missing. It then calls
 * ExecuteFunction by the function-import name. The mapping comes only from the model named in the
 * AfxAdminCrmContext connection string, and lazy loading is off.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Admin.Crm
{
    public class AfxAdminCrmContext : DbContext
    {
        public AfxAdminCrmContext()
            : base("name=AfxAdminCrmContext")
        {
            Configuration.LazyLoadingEnabled = false;
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // This blocks code-first model building, so the database-first mapping is the only
            // mapping used.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<Comment> Comments { get; set; }
        public DbSet<Message> Messages { get; set; }
        public DbSet<MessageTemplate> MessageTemplates { get; set; }
        public DbSet<MessageType> MessageTypes { get; set; }
        public DbSet<Query> Queries { get; set; }
        public DbSet<QuerySource> QuerySources { get; set; }
        public DbSet<QueryStatus> QueryStatus { get; set; }
        public DbSet<QueryType> QueryTypes { get; set; }
    
        /// <summary>
        /// Returns the rows of Pr_MessageTemplateSqlTester for one template, filled by column name
        /// onto MessageTemplateSqlTest.
        /// </summary>
        public virtual ObjectResult<MessageTemplateSqlTest> Pr_MessageTemplateSqlTester(Nullable<long> messageTemplateID)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(MessageTemplateSqlTest).Assembly);

            var messageTemplateIDParameter = messageTemplateID.HasValue ?
                new ObjectParameter("MessageTemplateID", messageTemplateID) :
                new ObjectParameter("MessageTemplateID", typeof(long));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MessageTemplateSqlTest>("Pr_MessageTemplateSqlTester", messageTemplateIDParameter);
        }
    
        /// <summary>
        /// The rows are materialized as MessageTemplate entities under the default AppendOnly merge
        /// option. If a template with the same key is already tracked by this context, the existing
        /// tracked object comes back instead of the procedure's values.
        /// </summary>
        public virtual ObjectResult<MessageTemplate> Pr_MessageTemplateTester(Nullable<short> entityID, Nullable<long> itemID, Nullable<long> messageTemplateID)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(MessageTemplate).Assembly);

            // For example, entityID = null gives an EntityID parameter typed short holding null,
            // while entityID = 2 gives EntityID = 2.
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(short));

            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));

            var messageTemplateIDParameter = messageTemplateID.HasValue ?
                new ObjectParameter("MessageTemplateID", messageTemplateID) :
                new ObjectParameter("MessageTemplateID", typeof(long));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MessageTemplate>("Pr_MessageTemplateTester", entityIDParameter, itemIDParameter, messageTemplateIDParameter);
        }

        /// <summary>
        /// This is the same call with an explicit merge option. OverwriteChanges replaces tracked
        /// values with the procedure's output, and NoTracking keeps the rows out of the context.
        /// </summary>
        public virtual ObjectResult<MessageTemplate> Pr_MessageTemplateTester(Nullable<short> entityID, Nullable<long> itemID, Nullable<long> messageTemplateID, MergeOption mergeOption)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(MessageTemplate).Assembly);

            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(short));

            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));

            var messageTemplateIDParameter = messageTemplateID.HasValue ?
                new ObjectParameter("MessageTemplateID", messageTemplateID) :
                new ObjectParameter("MessageTemplateID", typeof(long));

            // ExecuteFunction takes the merge option before the parameter list.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MessageTemplate>("Pr_MessageTemplateTester", mergeOption, entityIDParameter, itemIDParameter, messageTemplateIDParameter);
        }

	/// <summary>
	/// Runs Pr_MessageSearch. Sender and recipients become NULL only when they are null, so an
	/// empty string reaches the procedure as a value.
	/// </summary>
	public virtual ObjectResult<Pr_MessageSearch_Result> Pr_MessageSearch(Nullable<int> entityID, Nullable<long> itemID, string sender, string recipients, Nullable<bool> isHtml, Nullable<System.DateTime> startDate, Nullable<System.DateTime> endDate)
        {
            ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.LoadFromAssembly(typeof(Pr_MessageSearch_Result).Assembly);
    
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            var senderParameter = sender != null ?
                new ObjectParameter("Sender", sender) :
                new ObjectParameter("Sender", typeof(string));
    
            var recipientsParameter = recipients != null ?
                new ObjectParameter("Recipients", recipients) :
                new ObjectParameter("Recipients", typeof(string));
    
            var isHtmlParameter = isHtml.HasValue ?
                new ObjectParameter("IsHtml", isHtml) :
                new ObjectParameter("IsHtml", typeof(bool));
    
            var startDateParameter = startDate.HasValue ?
                new ObjectParameter("StartDate", startDate) :
                new ObjectParameter("StartDate", typeof(System.DateTime));
    
            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Pr_MessageSearch_Result>("Pr_MessageSearch", entityIDParameter, itemIDParameter, senderParameter, recipientsParameter, isHtmlParameter, startDateParameter, endDateParameter);
        }
    }
}
