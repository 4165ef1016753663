/*
 * A CRM comment row holding its key, EntityID and ItemID, the Comment1 column, a cancelled flag,
 * and the creating and updating user IDs with their dates.
 */
using System;

namespace Lannera.Afx.Admin.Crm
{
    public class Comment
    {
        public long CommentID { get; set; }
        public int EntityID { get; set; }
        public long ItemID { get; set; }
        public string Comment1 { get; set; }
        public bool IsCancelled { get; set; }
        public long CreatedByID { get; set; }
        public DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
