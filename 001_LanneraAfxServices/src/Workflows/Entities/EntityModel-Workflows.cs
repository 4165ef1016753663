/*
 * Defines plain data classes for workflows. They cover documents attached to a workflow instance,
 * documents attached to a workflow template, and the outcome of submitting a workflow to its next
 * step. The procedure result and the view row have identical columns. WorkflowInstanceDocument
 * carries the same key and flag columns without the description and verification status, and adds
 * a link to its instance. The template document class links back to its WorkflowTemplate, and each
 * of the two navigation properties is virtual.
 */
namespace Lannera.Afx.Services.Workflows.Entities
{
    using System;
    
    public class Pr_WorkflowInstanceDocumentsGet_Result
    {
        public long WorkflowInstanceDocumentID { get; set; }
        public long WorkflowInstanceID { get; set; }
        public short DocumentTypeID { get; set; }
        /// <summary>
        /// Null means no document ID is recorded for this row.
        /// </summary>
        public Nullable<long> DocumentID { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsCancelled { get; set; }
        public string DocumentDescription { get; set; }
        /// <summary>
        /// Null means no verification status is recorded for the document.
        /// </summary>
        public Nullable<short> DocumentVerificationStatusID { get; set; }
    }
}
namespace Lannera.Afx.Services.Workflows.Entities
{
    using System;

    public class SubmitToNextStepOutcome
    {
        public string Title { get; set; }
        public bool IsSuccessfull { get; set; }
        public string OutcomeDetails { get; set; }
        public bool RequiredForSubmitting { get; set; }
    }
}
namespace Lannera.Afx.Services.Workflows.Entities
{
    using System;
    
    public class Vw_WorkflowInstanceDocument
    {
        public long WorkflowInstanceDocumentID { get; set; }
        public long WorkflowInstanceID { get; set; }
        public short DocumentTypeID { get; set; }
        /// <summary>
        /// Null means no document ID is recorded for this row.
        /// </summary>
        public Nullable<long> DocumentID { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsCancelled { get; set; }
        public string DocumentDescription { get; set; }
        public Nullable<short> DocumentVerificationStatusID { get; set; }
    }
}
namespace Lannera.Afx.Services.Workflows.Entities
{
    using System;
    
    public class WorkflowInstanceDocument
    {
        public long WorkflowInstanceDocumentID { get; set; }
        public long WorkflowInstanceID { get; set; }
        public short DocumentTypeID { get; set; }
        public Nullable<long> DocumentID { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsCancelled { get; set; }
    
        /// <summary>
        /// Virtual so Entity Framework can override it in a generated proxy for lazy loading or
        /// change tracking.
        /// </summary>
        public virtual WorkflowInstance WorkflowInstance { get; set; }
    }
}
namespace Lannera.Afx.Services.Workflows.Entities
{
    using System;
    
    public class WorkflowTemplateDocument
    {
        public long WorkflowTemplateDocumentID { get; set; }
        public long WorkflowTemplateID { get; set; }
        public short DocumentTypeID { get; set; }
        public string IsRequiredSql { get; set; }
        public string IsAvailableForUploadSql { get; set; }
        public short OrderBy { get; set; }
        public bool IsCancelled { get; set; }
    
        /// <summary>
        /// Virtual so Entity Framework can override it in a generated proxy.
        /// </summary>
        public virtual WorkflowTemplate WorkflowTemplate { get; set; }
    }
}
