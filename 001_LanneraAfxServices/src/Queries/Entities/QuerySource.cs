/*
 * Lookup of query sources with a description and IsCancelled flag; GetQuerySources returns only
 * rows that are not cancelled, and Queries starts as an empty set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Queries.Entities
{
    public class QuerySource
    {
        public QuerySource()
        {
            this.Queries = new HashSet<Query>();
        }
    
        public short QuerySourceID { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
    
        public virtual ICollection<Query> Queries { get; set; }
    }
}
