/*
 * Records one type question's answer on one document, with who checked it, when, and comments. It
 * also links the answer to its document, its type question and its history rows.
 */
namespace Lannera.Afx.Services.Documents.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class DocumentQuestion
    {
        /// <summary>
        /// Starts the history collection empty so a new instance can be added to without a null
        /// check.
        /// </summary>
        public DocumentQuestion()
        {
            this.DocumentQuestionHistories = new HashSet<DocumentQuestionHistory>();
        }
    
        public long DocumentQuestionID { get; set; }
        public long DocumentID { get; set; }
        public long DocumentTypeQuestionID { get; set; }
        public string QuestionPassed { get; set; }
        public Nullable<long> CheckedByID { get; set; }
        public Nullable<System.DateTime> CheckedDate { get; set; }
        public string Comments { get; set; }
    
        /// <summary>
        /// JavaScriptSerializer skips these ScriptIgnore navigation properties.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public virtual ICollection<DocumentQuestionHistory> DocumentQuestionHistories { get; set; }
        [System.Web.Script.Serialization.ScriptIgnore]
        public virtual Document Document { get; set; }
        [System.Web.Script.Serialization.ScriptIgnore]
        public virtual DocumentTypeQuestion DocumentTypeQuestion { get; set; }
    }
}
