/*
 * Lookup of query statuses with a description and IsCancelled flag; GetQueryStatuses returns only
 * uncancelled rows, and Queries starts as an empty set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Queries.Entities
{
    public class QueryStatus
    {
        public QueryStatus()
        {
            this.Queries = new HashSet<Query>();
        }
    
        public short QueryStatusID { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
    
        public virtual ICollection<Query> Queries { get; set; }
    }
}
