/*
 * Describes a kind of record that documents attach to, matched by Document.EntityID.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentEntity
    {


        public DocumentEntity()
        {
            this.Users = new HashSet<DocumentsUser>();
        }

        public int EntityID { get; set; }
        public string EntityName { get; set; }
        public string EntityTableName { get; set; }
        public string EntityKey { get; set; }
        public string EntityViewName { get; set; }
        /// <summary>
        /// Start of each SharePoint folder name, followed by the zero-padded item ID, e.g. prefix +
        /// "0000042".
        /// </summary>
        public string FolderPrefix { get; set; }
        public bool IsCancelled { get; set; }
        public string EntityDataTableName { get; set; }
    
        /// <summary>
        /// ScriptIgnore keeps the user collection out of JavaScriptSerializer output.
        /// </summary>
        [ScriptIgnore]
        public virtual ICollection<DocumentsUser> Users { get; set; }
    }
}
