/*
 * One verification status entry: a numeric ID, title, description and a cancelled flag.
 */
namespace Lannera.Afx.Services.Documents.Entities
{
    public class DocumentVerificationStatu
    {
        public short DocumentVerificationStatusID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
    }
}
