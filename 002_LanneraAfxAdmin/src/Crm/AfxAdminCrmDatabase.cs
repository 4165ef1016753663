/*
 * A query layer over its own new CRM context. It lists messages and the non-cancelled query lookup
 * rows, and forwards message search and template test calls to the context's procedure wrappers.
 * Most methods call ToList so rows are read before returning; the SQL tester returns the procedure
 * result as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Admin.Crm
{
    public class AfxAdminCrmDatabase : Database<AfxAdminCrmContext>
    {
        public AfxAdminCrmDatabase()
            : base(new AfxAdminCrmContext())
        {
        }

        /// <summary>
        /// A null count returns every message, highest MessageID first. Otherwise only the top
        /// count are returned; for example, a count of 5 gives the five highest MessageIDs.
        /// </summary>
        public IEnumerable<Message> GetMessages(int? count)
        {
            return count == null
                       ? Context.Messages.OrderByDescending(m => m.MessageID).ToList()
                       : Context.Messages.OrderByDescending(m => m.MessageID).Take(count.Value).ToList();
        }

        public IEnumerable<QueryType> GetQueryTypes()
        {
            // Cancelled rows are left out, and no sort order is applied.
            return Context.QueryTypes.Where(item => !item.IsCancelled).ToList();
        }

        public IEnumerable<QueryType> GetQueryTypes(int count)
        {
            // With no OrderBy, which count rows come back is left to the database.
            return Context.QueryTypes.Where(item => !item.IsCancelled).Take(count).ToList();
        }
        
        public IEnumerable<QueryStatus> GetQueryStatus()
        {
            return Context.QueryStatus.Where(item => !item.IsCancelled).ToList();
        }

        public IEnumerable<QueryStatus> GetQueryStatus(int count)
        {
            // Same as GetQueryStatus(), limited to count rows in database order.
            return Context.QueryStatus.Where(item => !item.IsCancelled).Take(count).ToList();
        }
        
        public IEnumerable<QuerySource> GetQuerySources()
        {
            return Context.QuerySources.Where(item => !item.IsCancelled).ToList();
        }

        public IEnumerable<QuerySource> GetQuerySources(int count)
        {
            // Same as GetQuerySources(), limited to count rows in database order.
            return Context.QuerySources.Where(item => !item.IsCancelled).Take(count).ToList();
        }

        public IEnumerable<object> SearchMessages(short entityID, long itemID, string sender,
                                                                 string recipients, bool? isHtml, long createdByID,
                                                                 DateTime startDate, DateTime endDate)
        {
            // entityID widens from short to the int the wrapper takes.
            return Context.Pr_MessageSearch(entityID, itemID, sender, recipients, isHtml, startDate, endDate).ToList();
        }

        public MessageTemplate MessageTemplateHtmlTester(short entityID, long itemID, long messageTemplateID)
        {
            // Uses only the first row the procedure returns, or returns null when it returns none.
            return Context.Pr_MessageTemplateTester(entityID, itemID, messageTemplateID).FirstOrDefault();
        }

        public IEnumerable<MessageTemplateSqlTest> MessageTemplateSqlTester(long messageTemplateID)
        {
            // The result is not buffered: the ObjectResult must be read while this context is
            // alive, and only once.
            return Context.Pr_MessageTemplateSqlTester(messageTemplateID);
        }
    }
}
