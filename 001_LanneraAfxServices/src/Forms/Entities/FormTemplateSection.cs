/*
 * Entity for one section of a form template, holding display text, a sort key and state flags. It
 * owns the section's fields, which start as an empty HashSet.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Forms.Entities
{
    public class FormTemplateSection
    {
        /// <summary>
        /// These two bools sit outside the Properties region, next to the string-typed state flags
        /// below.
        /// </summary>
        public bool IsEditable { get; set; }
        public bool IsCaptureComplete { get; set; }

        #region Constructors and finalisers
        public FormTemplateSection()
        {
            FormTemplateSectionFields = new HashSet<FormTemplateSectionField>();
        }
        #endregion

        #region Properties
        public long FormTemplateSectionID { get; set; }
        public Nullable<long> FormTemplateID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Abbreviation { get; set; }
        /// <summary>
        /// Sort key; GetActiveFormTemplate orders sections by it, and also orders each section's
        /// fields by their own OrderBy.
        /// </summary>
        public short OrderBy { get; set; }
        public bool IsCancelled { get; set; }
        /// <summary>
        /// IsEnabled, IsCollapsed and IsHidden are strings, not bools, so callers compare text
        /// rather than test a flag.
        /// </summary>
        public string IsEnabled { get; set; }
        public string IsCollapsed { get; set; }
        public string IsHidden { get; set; }
        /// <summary>
        /// Excluded from JavaScriptSerializer output so a serialized section does not lead back
        /// into its template and its sections.
        /// </summary>
        [ScriptIgnore]
        public virtual FormTemplate FormTemplate { get; set; }
        public virtual ICollection<FormTemplateSectionField> FormTemplateSectionFields { get; set; }
        #endregion
    }
}
