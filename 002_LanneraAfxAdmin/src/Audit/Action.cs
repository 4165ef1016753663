/*
 * A lookup row for audit actions, holding a short key, a name, a cancelled flag and its related
 * History rows.
 */
using System;
using System.Collections.Generic;
using Lannera.Afx.Services.Audits.Entities;

namespace Lannera.Afx.Admin.Audit
{
    public class Action
    {
        public Action()
        {
            // A new instance starts with an empty set, so Histories is not null. Lazy loading is
            // off in the audit context, so this set stays empty unless the rows are loaded
            // explicitly.
            Histories = new HashSet<History>();
        }

        public short ActionID { get; set; }
        public string Name { get; set; }
        public bool IsCancelled { get; set; }

        public virtual ICollection<History> Histories { get; set; }
    }
}
