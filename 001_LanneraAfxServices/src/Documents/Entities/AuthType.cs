/*
 * Lookup row for a store location's authentication method; its AuthTypeID values are the ones
 * DocumentsDatabase compares with LocationAuthTypeEnum.
 */
using System.Collections.Generic;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Services.Documents.Entities;

namespace Lannera.Afx.Services.Documents.Entities
{
    public class AuthType
    {
        public AuthType()
        {
            this.DocumentStoreLocations = new HashSet<DocumentStoreLocation>();
        }

        public short AuthTypeID { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// ScriptIgnore keeps this back-reference out of JavaScriptSerializer output.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public virtual ICollection<DocumentStoreLocation> DocumentStoreLocations { get; set; }
    }
}
