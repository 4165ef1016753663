/*
 * Sends comment creates, updates and deletes to stored procedures through the comment context, and
 * reads comments back with their creator loaded. Each write passes the current web user's
 * lowercased name to the procedure. Each write catches exceptions and returns a message, where an
 * empty string means success. Both reads leave out rows whose IsCancelled flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using Lannera.Afx.Services.Comments.Entities;
using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Services.Comments
{
    public class CommentsDatabase : Database<CommentContext>
    {

        public CommentsDatabase()
            : base(new CommentContext())
        {
        }

        /// <summary>
        /// Must be read during a web request, because HttpContext.Current is dereferenced without a
        /// null check; anonymous users give an empty string, not null.
        /// </summary>
        public string UserName
        {
            get
            {
                if ((System.Web.HttpContext.Current.User != null) && (System.Web.HttpContext.Current.User.Identity.IsAuthenticated))
                {
                    return System.Web.HttpContext.Current.User.Identity.Name.ToLower();
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns the new id with an error message that is empty on success: procedure result 42
        /// gives (42, ""), -1 gives (-1, "Unknown error occured"), no row or a null value gives the
        /// same -1 pair, and an exception gives -1 with its message.
        /// </summary>
        public KeyValuePair<long, string> Create(int entityID, long itemID, string comment)
        {
            KeyValuePair<long, string> result;   
                #region "Create Comment"
                try
                {
                    long? commentID = Context.Pr_CommentCreate(entityID, itemID, comment, UserName).SingleOrDefault();

                    if (commentID != null)
                    {
                        result = new KeyValuePair<long, string>((long)commentID, ((long)commentID != -1 ? string.Empty : "Unknown error occured"));
                    }
                    else
                    {
                        result = new KeyValuePair<long, string>(-1, "Unknown error occured");
                    }
                }
                catch (Exception ex)
                {
                    // The inner exception, where there is one, carries the database message rather
                    // than the Entity Framework wrapper text.
                    result = new KeyValuePair<long, string>(-1, (ex.InnerException ?? ex).Message);
                }
                #endregion
            return result;
        }

        /// <summary>
        /// An empty return means the procedure reported true; false, no row or a null value all
        /// give the generic message, and an exception gives the innermost available message.
        /// </summary>
        public string Update(long commentID, string comment)
        {
            string result;
            #region "Update comment"
            try
            {
                bool? updateResult = Context.Pr_CommentUpdate(commentID, comment, UserName).SingleOrDefault();

                if (updateResult != null)
                {
                    result = ((bool)updateResult ? string.Empty : "Unknown error occured"); 
                }
                else
                {
                    result = "Unknown error occured";
                }
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Follows the same result convention as Update: empty string on a true result, otherwise a
        /// message.
        /// </summary>
        public string Delete(long commentID)
        {
            string result;
            #region "Delete comment"
            try
            {
                bool? deleteResult = Context.Pr_CommentDelete(commentID, UserName).SingleOrDefault();

                if (deleteResult != null)
                {
                    result = ((bool)deleteResult ? string.Empty : "Unknown error occured");
                }
                else
                {
                    result = "Unknown error occured";
                }
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
            }
            #endregion
            return result;
        }
                
        /// <summary>
        /// Returns null when the id is unknown or the comment is cancelled; only UserCreatedBy is
        /// eager-loaded, not UserUpdatedBy.
        /// </summary>
        public Comment GetComment(long commentID)
        {
            return Context.Comments.Include("UserCreatedBy").Where(a => a.CommentID == commentID && a.IsCancelled == false).FirstOrDefault();
        }

        public IEnumerable<Comment> GetComments(int entityID, long itemID)
        {
            // The query is deferred and runs only when enumerated, so the caller must enumerate it
            // while the context is still usable.
            return Context.Comments.Include("UserCreatedBy").Where(q => q.EntityID == entityID && q.ItemID == itemID && !q.IsCancelled);
        }
    }
}
