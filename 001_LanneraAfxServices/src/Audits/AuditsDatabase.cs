/*
 * Reads the audit rows for one entity item, filters them in memory, sorts them by date, and writes
 * new entries through a stored-procedure call on the shared audit context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Services.Audits.Entities;

namespace Lannera.Afx.Services.Audits
{
    public class AuditsDatabase : Database<AuditContext>
    {
        public AuditsDatabase()
            : base(new AuditContext())
        { }

        public IEnumerable<Vw_Audits> GetAudits(int entityID, long itemID, short? sourceID, short? actionID, string order)
        {
            // Any order other than asc or desc in any letter case, including null or empty, falls
            // back to ascending; for example "DESC" stays descending and "up" becomes "asc".
            if (string.IsNullOrEmpty(order) || (order.ToLower() != "asc" && order.ToLower() != "desc"))
            { order = "asc"; }

            var audits = Context
                .Vw_Audits.Where(q => q.EntityID == entityID && q.ItemID == itemID)
                .ToList();

            // A null or -1 source or action ID means no filter; any other value narrows the list
            // already loaded.
            if (sourceID != null && sourceID.Value != -1)
            { audits = audits.Where(a => a.SourceID == sourceID.Value).ToList(); }

            if (actionID != null && actionID.Value != -1)
            { audits = audits.Where(a => a.ActionID == actionID.Value).ToList(); }

            return (order.ToLower() == "asc") ? audits.OrderBy(a => a.AuditDate) : audits.OrderByDescending(a => a.AuditDate);
        }

        public void WriteEntry(long userID, string source, string action, string description, bool isCritical, bool isException, int entityID, long? itemID)
        {
            Context.Pr_WriteEntryByID(userID, source, action, description, isCritical, isException, entityID, itemID);
        }
    }
}
