/*
 * A query layer over its own new audit context. It forwards search filters to the context's
 * stored-procedure wrappers and reads the Source and Action lookup lists. Every method calls
 * ToList, so each query runs and its rows are buffered before the method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Admin.Audit
{
    public class AfxAdminAuditDatabase : Database<AfxAdminAuditContext>
    {
        public AfxAdminAuditDatabase()
            : base(new AfxAdminAuditContext())
        {
        }

        /// <summary>
        /// Only isCritical and isException can be left unset. Every other filter is non-nullable,
        /// so a value is always sent and the procedure never gets NULL for it. entityID widens from
        /// short to the int the wrapper takes.
        /// </summary>
        public IEnumerable<object> SearchAuditHistory(short sourceID, short actionID, short entityID,
                                                              long itemID, bool? isCritical, bool? isException,
                                                              long createdByID,
                                                              DateTime startDate, DateTime endDate)
        {
            return Context.Pr_AuditHistorySearch(sourceID, actionID, entityID, itemID, isCritical, isException,
                                                 createdByID, startDate, endDate).ToList();
        }

        /// <summary>
        /// Every filter here is nullable and is passed through unchanged.
        /// </summary>
        public IEnumerable<object> SearchAuditSystemLog(string tableName, long? tableKey, string tableOperation,
                                                                  long? createdByID, DateTime? startDate,
                                                                  DateTime? endDate)
        {
            return
                Context.Pr_AuditSystemLogSearch(tableName, tableKey, tableOperation, createdByID, startDate, endDate)
                       .ToList();
        }

        public IEnumerable<Source> GetSources()
        {
            // Only non-cancelled sources are returned, sorted by Name.
            return Context.Sources.Where(item => item.IsCancelled == false).OrderBy(item => item.Name).ToList();
        }

        public IEnumerable<Source> GetSources(int count)
        {
            // Take runs after OrderBy, so this keeps the first count sources by name; a count of 0
            // yields an empty list.
            return Context.Sources.Where(item => item.IsCancelled == false).OrderBy(item => item.Name).Take(count).
                ToList();
        }

        public IEnumerable<Action> GetActions()
        {
            return Context.Actions.Where(item => item.IsCancelled == false).OrderBy(item => item.Name).ToList();
        }

        public IEnumerable<Action> GetActions(int count)
        {
            // This uses the same filter and order as GetActions(), then keeps the first count
            // actions by name.
            return Context.Actions.Where(item => item.IsCancelled == false).OrderBy(item => item.Name).Take(count).
                ToList();
        }
    }
}
