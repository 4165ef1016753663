/*
 * Entity classes for checklists: a template holds questions, each question names a capture field
 * and gathers results keyed by entity and item IDs, and each template carries a status. Each class
 * pairs scalar key columns with virtual navigation properties that Entity Framework can fill. For
 * JavaScriptSerializer output, every child-to-parent link is written while every
 * parent-to-children collection carries ScriptIgnore. Serializing a result therefore reaches its
 * question, the question's capture field and template, and the template's status without ever
 * looping back.
 */
namespace Lannera.Afx.Services.Forms.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    
    public class CaptureField
    {
        /// <summary>
        /// The collection starts empty rather than null, so a new object can take questions at
        /// once; no class here overrides Equals, so the set compares by reference and holds a given
        /// instance only once.
        /// </summary>
        public CaptureField()
        {
            this.ChecklistTemplateQuestions = new HashSet<ChecklistTemplateQuestion>();
        }
    
        public short CaptureFieldID { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
    
        /// <summary>
        /// Ignored because a serialized question writes its CaptureField, and following this
        /// collection back to the same question would form a cycle, which JavaScriptSerializer
        /// rejects with an exception.
        /// </summary>
        [ScriptIgnore]
        public virtual ICollection<ChecklistTemplateQuestion> ChecklistTemplateQuestions { get; set; }
    }

    public class ChecklistResult
    {
        public long ChecklistResultID { get; set; }
        public int EntityID { get; set; }
        public long ItemID { get; set; }
        /// <summary>
        /// Holds the key that the ChecklistTemplateQuestion navigation property below points to;
        /// the two should agree when both are set.
        /// </summary>
        public long ChecklistTemplateQuestionID { get; set; }
        public string Result { get; set; }
        public string Comments { get; set; }
    
        public virtual ChecklistTemplateQuestion ChecklistTemplateQuestion { get; set; }
    }

    public class ChecklistTemplate
    {
        public ChecklistTemplate()
        {
            this.ChecklistTemplateQuestions = new HashSet<ChecklistTemplateQuestion>();
        }
    
        public long ChecklistTemplateID { get; set; }
        public int EntityID { get; set; }
        public long ItemID { get; set; }
        public short ChecklistTemplateStatusID { get; set; }
        public string ChecklistTitle { get; set; }
        public short Version { get; set; }
        public bool IsCancelled { get; set; }
    
        public virtual ChecklistTemplateStatus ChecklistTemplateStatus { get; set; }
        /// <summary>
        /// Ignored for the same cycle reason: each question writes its ChecklistTemplate, so the
        /// template must not write its questions.
        /// </summary>
        [ScriptIgnore]
        public virtual ICollection<ChecklistTemplateQuestion> ChecklistTemplateQuestions { get; set; }
    }

    public class ChecklistTemplateQuestion
    {
        public ChecklistTemplateQuestion()
        {
            this.ChecklistResults = new HashSet<ChecklistResult>();
        }
    
        public long ChecklistTemplateQuestionID { get; set; }
        public long ChecklistTemplateID { get; set; }
        public short CaptureFieldID { get; set; }
        public string Question { get; set; }
        public string CommentLabel { get; set; }
        public string RelatedLinks { get; set; }
        public long OrderBy { get; set; }
        public bool IsCancelled { get; set; }
        public string DataSourceName { get; set; }
        public string DataSourceCriteria { get; set; }
    
        [ScriptIgnore]
        public virtual ICollection<ChecklistResult> ChecklistResults { get; set; }
        public virtual CaptureField CaptureField { get; set; }
        public virtual ChecklistTemplate ChecklistTemplate { get; set; }
    }

    public class ChecklistTemplateStatus
    {
        public ChecklistTemplateStatus()
        {
            this.ChecklistTemplates = new HashSet<ChecklistTemplate>();
        }
    
        public short ChecklistTemplateStatusID { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
    
        [ScriptIgnore]
        public virtual ICollection<ChecklistTemplate> ChecklistTemplates { get; set; }
    }
}
