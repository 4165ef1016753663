/*
 * Content row for a document, loaded together with its Document by GetDocumentStores.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentStore
    {
        public long DocumentStoreID { get; set; }
        public long DocumentID { get; set; }
        public short Version { get; set; }
        /// <summary>
        /// The file bytes; Name, Ext, MimeType and Size mirror what the SQL upload sends.
        /// </summary>
        public byte[] ContentBLOB { get; set; }
        public string MimeType { get; set; }
        public long Size { get; set; }
        public string Name { get; set; }
        public string Ext { get; set; }
        public virtual Document Document { get; set; }
    }
}
