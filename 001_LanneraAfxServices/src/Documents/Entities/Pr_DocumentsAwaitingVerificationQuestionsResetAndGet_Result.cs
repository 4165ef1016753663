/*
 * Row shape for a document's questions: the stored answer and comments combined with the question
 * text, capture field and order key.
 */
namespace Lannera.Afx.Services.Documents.Entities
{
    public class Pr_DocumentsAwaitingVerificationQuestionsResetAndGet_Result
    {
        public long DocumentQuestionID { get; set; }
        public long DocumentID { get; set; }
        public string QuestionPassed { get; set; }
        public string Comments { get; set; }
        public short CaptureFieldID { get; set; }
        public string Question { get; set; }
        public long OrderBy { get; set; }
    }
}
