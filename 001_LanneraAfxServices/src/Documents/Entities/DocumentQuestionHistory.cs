/*
 * Stores a past check of a document question: the answer, checker and time, plus the document and
 * type question it concerns.
 */
namespace Lannera.Afx.Services.Documents.Entities
{
    using System;
    
    public class DocumentQuestionHistory
    {
        public long DocumentQuestionHistoryID { get; set; }
        public long DocumentQuestionID { get; set; }
        public string QuestionPassed { get; set; }
        public Nullable<long> CheckedByID { get; set; }
        public Nullable<System.DateTime> CheckedDate { get; set; }
        public bool IsLatestVerifierCheck { get; set; }
        public long DocumentID { get; set; }
        public Nullable<long> DocumentTypeQuestionID { get; set; }
    
        /// <summary>
        /// Only this back-reference is hidden from JavaScriptSerializer; the Document link below is
        /// still serialized.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public virtual DocumentQuestion DocumentQuestion { get; set; }
        public virtual Document Document { get; set; }
    }
}
