/*
 * Lookup of query types holding a description, default assigned and escalated user role IDs and an
 * IsCancelled flag; GetQueryTypes hides cancelled rows, and Queries starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Queries.Entities
{
    public class QueryType
    {
        public QueryType()
        {
            this.Queries = new HashSet<Query>();
        }
    
        public short QueryTypeID { get; set; }
        public string Description { get; set; }
        public short DefaultAssignedToUserRoleID { get; set; }
        public short DefaultEscalatedToUserRoleID { get; set; }
        public bool IsCancelled { get; set; }
    
        public virtual ICollection<Query> Queries { get; set; }
    }
}
