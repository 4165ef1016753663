/*
 * Entity Framework context over the document tables, opened with the connection string named
 * DocumentContext in configuration. It exposes a set for each entity and wrappers for the two
 * stored procedures that DocumentsDatabase calls.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentContext : DbContext
    {
        public DocumentContext()
            : base("name=DocumentContext")
        {
        }

        /// <summary>
        /// Throwing here blocks Code First model building, so the model must come from the mapping
        /// metadata the named connection string points to; otherwise the context fails on first
        /// use.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<DocumentMimeType> DocumentMimeTypes { get; set; }
        public DbSet<Document> Documents { get; set; }
        public DbSet<DocumentStore> DocumentStores { get; set; }
        public DbSet<DocumentStoreLocation> DocumentStoreLocations { get; set; }
        public DbSet<DocumentStoreType> DocumentStoreTypes { get; set; }
        public DbSet<DocumentType> DocumentTypes { get; set; }
        public DbSet<AuthType> AuthTypes { get; set; }
        public DbSet<DocumentsUser> DocumentsUsers { get; set; }
        public DbSet<DocumentEntity> DocumentEntities { get; set; }
    
        /// <summary>
        /// DocumentIDs is one string holding all source IDs. Each null argument becomes a typed
        /// ObjectParameter with no value, so the procedure receives a database null of the right
        /// type.
        /// </summary>
        public virtual ObjectResult<string> Pr_DocumentCopyMany(string documentIDs, Nullable<long> itemID, Nullable<int> entityID, Nullable<long> copiedByUserID)
        {
            ObjectParameter documentIDsParameter = documentIDs != null ?
                new ObjectParameter("DocumentIDs", documentIDs) :
                new ObjectParameter("DocumentIDs", typeof(string));
    
            ObjectParameter itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            ObjectParameter entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            ObjectParameter copiedByUserIDParameter = copiedByUserID.HasValue ?
                new ObjectParameter("CopiedByUserID", copiedByUserID) :
                new ObjectParameter("CopiedByUserID", typeof(long));
    
            // Runs the function import by name on the underlying ObjectContext; DocumentsDatabase
            // treats a first result of "1" as success.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<string>("Pr_DocumentCopyMany", documentIDsParameter, itemIDParameter, entityIDParameter, copiedByUserIDParameter);
        }
    
        public virtual ObjectResult<string> Pr_DocumentTemplateDataGet(Nullable<int> entityID, Nullable<long> itemID)
        {
            ObjectParameter entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            ObjectParameter itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            // Returns the template data as strings; DocumentsDatabase parses the first one as XML.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<string>("Pr_DocumentTemplateDataGet", entityIDParameter, itemIDParameter);
        }
    }
}
