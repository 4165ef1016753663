/*
 * Lookup of store kinds; its DocumentStoreTypeID values are cast to DocumentStoreTypeEnum to
 * choose SharePoint or SQL handling.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentStoreType
    {
        public DocumentStoreType()
        {
            this.DocumentStoreLocations = new HashSet<DocumentStoreLocation>();
        }
        
        public short DocumentStoreTypeID { get; set; }
        public string Description { get; set; }
    
        /// <summary>
        /// ScriptIgnore keeps the locations out of JavaScriptSerializer output.
        /// </summary>
        [ScriptIgnore]
        public virtual ICollection<DocumentStoreLocation> DocumentStoreLocations { get; set; }
    }
}
