/*
 * Entity classes describing a form template's documents, the checks attached to each document, and
 * the fields of template sections. Each holds key columns plus virtual navigation properties for
 * Entity Framework. Here serialization runs from parent to child, unlike the checklist classes: a
 * document writes its checks. Every link back up to a document, template or section carries
 * ScriptIgnore, which keeps JavaScriptSerializer out of cycles.
 */
namespace Lannera.Afx.Services.Forms.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    
    public class FormTemplateDocument
    {
        /// <summary>
        /// Starts with an empty set so a new document can take checks at once; since the class does
        /// not override Equals, the set compares by reference.
        /// </summary>
        public FormTemplateDocument()
        {
            this.FormTemplateDocumentChecks = new HashSet<FormTemplateDocumentCheck>();
        }
    
        public long FormTemplateDocumentID { get; set; }
        public long FormTemplateID { get; set; }
        public short DocumentTypeID { get; set; }
        public short OrderBy { get; set; }
        public bool IsCancelled { get; set; }
        /// <summary>
        /// These three rules are kept as strings, not bools, so their text is stored and passed on
        /// unchanged; nothing in these classes evaluates them.
        /// </summary>
        public string IsAvailableForUploadSql { get; set; }
        public string IsRequiredSql { get; set; }
        public string IsRequiredWeb { get; set; }
    
        public virtual ICollection<FormTemplateDocumentCheck> FormTemplateDocumentChecks { get; set; }
        /// <summary>
        /// Ignored because the document is written inside its template's output when reached from
        /// above; following this link back up would loop.
        /// </summary>
        [ScriptIgnore]
        public virtual FormTemplate FormTemplate { get; set; }
    }

    public class FormTemplateDocumentCheck
    {
        public long FormTemplateDocumentCheckID { get; set; }
        public long FormTemplateDocumentID { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Nullable, so a check may carry no related section ID at all.
        /// </summary>
        public Nullable<long> RelatedFormTemplateSectionID { get; set; }
        public string IsRequired { get; set; }
        /// <summary>
        /// Several field IDs share this one string; nothing here splits it or checks its format.
        /// </summary>
        public string RelatedFormTemplateSectionFieldIDs { get; set; }
        /// <summary>
        /// Nullable, so a check can leave this unset instead of choosing true or false.
        /// </summary>
        public Nullable<bool> ContinueVerificationOnFailure { get; set; }
        public long OrderBy { get; set; }
    
        [ScriptIgnore]
        public virtual FormTemplateDocument FormTemplateDocument { get; set; }
    }

    public class FormTemplateSectionField
    {
        public long FormTemplateSectionFieldID { get; set; }
        public long FormTemplateSectionID { get; set; }
        public short CaptureFieldID { get; set; }
        public string FieldLabel { get; set; }
        public string FieldName { get; set; }
        public string FieldLocation { get; set; }
        public string FieldToolTip { get; set; }
        public string FieldDefault { get; set; }
        public string GroupName { get; set; }
        public string DisplayType { get; set; }
        public long OrderBy { get; set; }
        public string DataSourceName { get; set; }
        public string DataSourceCriteria { get; set; }
        public string IsRequired { get; set; }
        public string ValidationRules { get; set; }
        public string IsVisible { get; set; }
        public string IsEnabled { get; set; }
        public bool IsCancelled { get; set; }
        public bool IncludeOnSearchView { get; set; }
        public string DataSourcePrimaryKey { get; set; }
        public bool IncludeInPerformanceStatistics { get; set; }
        public string FieldErrorToolTip { get; set; }
    
        /// <summary>
        /// Ignored for the same reason as the document links: a field is reached from its section,
        /// and writing the section again would form a cycle.
        /// </summary>
        [ScriptIgnore]
        public virtual FormTemplateSection FormTemplateSection { get; set; }
    }
}
