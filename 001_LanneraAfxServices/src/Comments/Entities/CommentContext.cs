/*
 * Entity Framework context for comments that exposes the comment and user sets and wraps three
 * stored procedures. Each wrapper turns every argument into an ObjectParameter, giving a null
 * argument an explicit type so the procedure receives a database null. It then runs the procedure
 * by name through the underlying ObjectContext. The model comes from mapping metadata, not from
 * code-first conventions.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;

namespace Lannera.Afx.Services.Comments.Entities
{
    public class CommentContext : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework look the string up in the configuration file and
        /// fail if it is missing, instead of treating it as a database name.
        /// </summary>
        public CommentContext()
            : base("name=CommentContext")
        {
        }
    
        /// <summary>
        /// Throwing here stops Entity Framework from building a model by code-first convention, so
        /// the context only works with a connection string that carries the mapping metadata.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<Comment> Comments { get; set; }
        public DbSet<CommentsUser> CommentsUsers { get; set; }
    
        public virtual ObjectResult<Nullable<bool>> Pr_CommentUpdate(Nullable<long> commentID, string comment, string commentByUserName)
        {
            // A null id still needs a typed parameter so Entity Framework can bind it, and it
            // reaches the procedure as a database null.
            var commentIDParameter = commentID.HasValue ?
                new ObjectParameter("CommentID", commentID) :
                new ObjectParameter("CommentID", typeof(long));
    
            var commentParameter = comment != null ?
                new ObjectParameter("Comment", comment) :
                new ObjectParameter("Comment", typeof(string));
    
            var commentByUserNameParameter = commentByUserName != null ?
                new ObjectParameter("CommentByUserName", commentByUserName) :
                new ObjectParameter("CommentByUserName", typeof(string));
    
            // The function name must match a mapped function import; the returned ObjectResult can
            // be enumerated only once, which the callers' single SingleOrDefault satisfies.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_CommentUpdate", commentIDParameter, commentParameter, commentByUserNameParameter);
        }
    
        public virtual ObjectResult<Nullable<bool>> Pr_CommentDelete(Nullable<long> commentID, string commentByUserName)
        {
            var commentIDParameter = commentID.HasValue ?
                new ObjectParameter("CommentID", commentID) :
                new ObjectParameter("CommentID", typeof(long));
    
            var commentByUserNameParameter = commentByUserName != null ?
                new ObjectParameter("CommentByUserName", commentByUserName) :
                new ObjectParameter("CommentByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_CommentDelete", commentIDParameter, commentByUserNameParameter);
        }
    
        /// <summary>
        /// Yields the new comment id as a nullable long; CommentsDatabase.Create treats null or -1
        /// as failure.
        /// </summary>
        public virtual ObjectResult<Nullable<long>> Pr_CommentCreate(Nullable<int> entityID, Nullable<long> itemID, string comment, string commentByUserName)
        {
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            var commentParameter = comment != null ?
                new ObjectParameter("Comment", comment) :
                new ObjectParameter("Comment", typeof(string));
    
            var commentByUserNameParameter = commentByUserName != null ?
                new ObjectParameter("CommentByUserName", commentByUserName) :
                new ObjectParameter("CommentByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<long>>("Pr_CommentCreate", entityIDParameter, itemIDParameter, commentParameter, commentByUserNameParameter);
        }
    }
}
