/*
 * Template entity; CorrespondenceDatabase.GetMessageTemplates skips cancelled rows and, unless
 * asked to include them, system templates.
 */
namespace Lannera.Afx.Services.Correspondence.Entities
{
    public class MessageTemplate
    {
        public int MessageTemplateID { get; set; }
        public string Description { get; set; }
        public string Message { get; set; }
        public bool IsCancelled { get; set; }
        public string Subject { get; set; }
        public bool IsSystemTemplate { get; set; }
        public string RecipientSqlScript { get; set; }
        public string DatasetSqlScript { get; set; }
    }
}
