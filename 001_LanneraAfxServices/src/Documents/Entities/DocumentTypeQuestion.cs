/*
 * Defines a question asked for documents of one type, with its text, comment label, links, capture
 * field, data source settings and an order key, and collects the per-document answers to it.
 */
namespace Lannera.Afx.Services.Documents.Entities
{
    using System.Collections.Generic;
    
    public class DocumentTypeQuestion
    {
        /// <summary>
        /// Creates an empty answer set so the collection is not null on a new instance.
        /// </summary>
        public DocumentTypeQuestion()
        {
            this.DocumentQuestions = new HashSet<DocumentQuestion>();
        }
    
        public long DocumentTypeQuestionID { get; set; }
        public short DocumentTypeID { get; set; }
        public short CaptureFieldID { get; set; }
        public string Question { get; set; }
        public string CommentLabel { get; set; }
        public string RelatedLinks { get; set; }
        public long OrderBy { get; set; }
        public string DataSourceName { get; set; }
        public string DataSourceCriteria { get; set; }
        public bool IsCancelled { get; set; }
    
        [System.Web.Script.Serialization.ScriptIgnore]
        public virtual ICollection<DocumentQuestion> DocumentQuestions { get; set; }
        [System.Web.Script.Serialization.ScriptIgnore]
        public virtual DocumentType DocumentType { get; set; }
    }
}
