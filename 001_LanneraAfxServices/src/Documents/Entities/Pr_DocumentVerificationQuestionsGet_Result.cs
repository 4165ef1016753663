/*
 * Holds one row of document verification question data: the question text, whether it passed, any
 * comments, a capture field and a sort value.
 */
namespace Lannera.Afx.Services.Documents.Entities
{
    public class Pr_DocumentVerificationQuestionsGet_Result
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
