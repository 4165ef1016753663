/*
 * Holds one comment row, attached to a target by the EntityID and ItemID pair, with creator and
 * updater ids and dates. Rows with IsCancelled set are hidden by the CommentsDatabase reads.
 */
using System;
using System.Security;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace Lannera.Afx.Services.Comments.Entities
{
    public class Comment
    {
        public long CommentID { get; set; }
        public int EntityID { get; set; }
        public long ItemID { get; set; }
        public string Comments { get; set; }
        public long CreatedByID { get; set; }
        public DateTime CreatedDate { get; set; } 
        public long UpdatedByID { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsCancelled { get; set; }
        public virtual CommentsUser UserCreatedBy { get; set; }
        public virtual CommentsUser UserUpdatedBy { get; set; }
    }
}
