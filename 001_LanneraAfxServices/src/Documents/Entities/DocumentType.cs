/*
 * Category a document is uploaded under; its Description becomes the Title of each new document
 * created with this type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Documents.Entities
{
    public partial class DocumentType
    {
        public DocumentType()
        {
            this.Documents = new HashSet<Document>();
        }

        public short DocumentTypeID { get; set; }
        public string Description { get; set; }

        public int EntityID { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsDocumentTemplate { get; set; }
        public bool IsDocumentTitleEditable { get; set; }

        /// <summary>
        /// ScriptIgnore keeps the document collection out of JavaScriptSerializer output.
        /// </summary>
        [ScriptIgnore]
        public virtual ICollection<Document> Documents { get; set; }
    }
}
