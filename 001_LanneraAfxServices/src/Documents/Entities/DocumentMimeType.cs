/*
 * Mime type row a document refers to; an upload must match one of these rows or fall back to the
 * application/octet-stream row.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Web.Script.Serialization;
using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentMimeType
    {
        public DocumentMimeType()
        {
            this.Documents = new HashSet<Document>();
        }
        
        public short DocumentMimeTypeID { get; set; }
        /// <summary>
        /// Compared exactly with the uploaded content type, and passed along with content written
        /// to a SQL store.
        /// </summary>
        public string MimeType { get; set; }
        public string IconFileName { get; set; }
        public bool IsCancelled { get; set; }

        [ScriptIgnore]
        public virtual ICollection<Document> Documents { get; set; }
    }

    
}
