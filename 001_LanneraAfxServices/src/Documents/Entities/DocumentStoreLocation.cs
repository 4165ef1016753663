/*
 * Where and how a document's bytes are stored: DocumentStoreTypeID selects SharePoint or SQL
 * handling, and AuthTypeID selects anonymous or stored credentials.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentStoreLocation
    {
        public DocumentStoreLocation()
        {
            this.Documents = new HashSet<Document>();
        }

        public long DocumentStoreLocationID { get; set; }
        public short DocumentStoreTypeID { get; set; }
        public string Title { get; set; }
        
        /// <summary>
        /// A SharePoint list URL or a SQL connection string, depending on the store type; a
        /// SharePoint file's URI is built from it.
        /// </summary>
        [ScriptIgnore]
        public string ConnectionString { get; set; }
        
        /// <summary>
        /// Compared with LocationAuthTypeEnum; Anonymous ignores AuthUser, AuthPassword and
        /// AuthDomain.
        /// </summary>
        [ScriptIgnore]
        public short AuthTypeID { get; set; }
        
        [ScriptIgnore]
        public string AuthDomain { get; set; }
        
        [ScriptIgnore]
        public string AuthUser { get; set; }

        /// <summary>
        /// ScriptIgnore keeps connection details and credentials out of JavaScriptSerializer
        /// output, while AuthType and the user links are still serialized.
        /// </summary>
        [ScriptIgnore]
        public string AuthPassword { get; set; }

        [ScriptIgnore]
        public long CreatedByID { get; set; }
        [ScriptIgnore]
        public DateTime CreatedDate { get; set; }
        [ScriptIgnore]
        public long UpdatedByID { get; set; }
        [ScriptIgnore]
        public DateTime UpdatedDate { get; set; }
        
        public bool IsCancelled { get; set; }
    
        public virtual AuthType AuthType { get; set; }

        [ScriptIgnore]
        public virtual DocumentStoreType DocumentStoreType { get; set; }
        public virtual DocumentsUser UserCreatedBy { get; set; }
        public virtual DocumentsUser UserUpdatedBy { get; set; }

        [ScriptIgnore]
        public virtual ICollection<Document> Documents { get; set; }
    }
}
