/*
 * A message template row with description, subject, message, two SQL script columns and flags for
 * system templates and cancellation; the template tester procedure also returns rows of this type.
 */
namespace Lannera.Afx.Admin.Crm
{
    public class MessageTemplate
    {
        public int MessageTemplateID { get; set; }
        public string Description { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string RecipientSqlScript { get; set; }
        public string DatasetSqlScript { get; set; }
        public bool IsSystemTemplate { get; set; }
        public bool IsCancelled { get; set; }
    }
}
