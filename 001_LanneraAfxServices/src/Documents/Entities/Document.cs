/*
 * Metadata row for one uploaded file, attached to a record by EntityID and ItemID; the bytes live
 * in the store location it points to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lannera.Afx.Services.Documents.Entities
{

    public class Document
    {
        public Document()
        {
            this.DocumentStores = new HashSet<DocumentStore>();
        }
        public long DocumentID { get; set; }
        public short DocumentTypeID { get; set; }
        public int EntityID { get; set; }
        public long ItemID { get; set; }
        /// <summary>
        /// Holds the file name: uploads store it here, and the stores read it back as the file's
        /// name and extension.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Soft-delete flag; cancelled rows are hidden from GetDocuments.
        /// </summary>
        public bool IsCancelled { get; set; }
        public long CreatedByID { get; set; }
        public DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public DateTime UpdatedDate { get; set; }
        public short DocumentMimeTypeID { get; set; }
        public long DocumentStoreLocationID { get; set; }
        /// <summary>
        /// Filled from the document type's Description when the document is created.
        /// </summary>
        public string Title { get; set; }
    
        public virtual DocumentType DocumentType { get; set; }
        public virtual ICollection<DocumentStore> DocumentStores { get; set; }
        public virtual DocumentsUser UserCreatedBy { get; set; }
        public virtual DocumentsUser UserUpdatedBy { get; set; }
        public virtual DocumentMimeType DocumentMimeType { get; set; }
        public virtual DocumentStoreLocation DocumentStoreLocation { get; set; }
    }
}
