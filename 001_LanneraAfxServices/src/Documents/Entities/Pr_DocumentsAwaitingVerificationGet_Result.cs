/*
 * Row shape for a document awaiting verification: its ID, type ID and description.
 */
namespace Lannera.Afx.Services.Documents.Entities
{
    public class Pr_DocumentsAwaitingVerificationGet_Result
    {
        public long DocumentID { get; set; }
        public short DocumentTypeID { get; set; }
        public string Description { get; set; }
    }
}
