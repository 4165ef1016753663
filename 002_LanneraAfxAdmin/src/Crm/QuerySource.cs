/*
 * A query source lookup row with key, description, cancelled flag and the Query rows that
 * reference it.
 */
using System.Collections.Generic;

namespace Lannera.Afx.Admin.Crm
{
    public class QuerySource
    {
        public QuerySource()
        {
            // A new instance starts with an empty set; it fills only through explicit loading.
            Queries = new HashSet<Query>();
        }
    
        public short QuerySourceID { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
    
        public virtual ICollection<Query> Queries { get; set; }
    }
}
