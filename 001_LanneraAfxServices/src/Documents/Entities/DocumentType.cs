using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Lannera.Afx.Services.Documents.Entities
{
    public partial class DocumentType
    {

        /// <summary>
        /// Uploads read Description as the title of new documents.
        /// </summary>
        public short DocumentTypeID { get; set; }
        public string Description { get; set; }

        public int EntityID { get; set; }
    }
}
