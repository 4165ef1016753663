/*
 * A query type lookup row holding default assigned and escalated user role IDs, a
 * MessageTemplateID, a CustomPostScript string, a cancelled flag and the Query rows of that type.
 */
using System.Collections.Generic;

namespace Lannera.Afx.Admin.Crm
{
    public class QueryType
    {
        public QueryType()
        {
            // A new instance starts with an empty set, so Queries is not null; lazy loading is
            // off, so it fills only when loaded explicitly.
            Queries = new HashSet<Query>();
        }
    
        public short QueryTypeID { get; set; }
        public string Description { get; set; }
        public short DefaultAssignedToUserRoleID { get; set; }
        public short DefaultEscalatedToUserRoleID { get; set; }
        public int MessageTemplateID { get; set; }
        public string CustomPostScript { get; set; }
        public bool IsCancelled { get; set; }
    
        public virtual ICollection<Query> Queries { get; set; }
    }
}
