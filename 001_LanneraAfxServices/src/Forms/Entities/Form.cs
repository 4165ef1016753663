/*
 * Entity for a form, optionally tied to a workflow and an entity, owning its templates and tags.
 * The constructor starts both collections as empty HashSets, so a new Form can take children
 * without null checks.
 */
using System;
using System.Collections.Generic;

namespace Lannera.Afx.Services.Forms.Entities
{
    public class Form
    {
        #region Constructors and finalisers
        public Form()
        {
            FormTemplates = new HashSet<FormTemplate>();
            FormTags = new HashSet<FormTag>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Key of the form; FormTemplate.FormID and FormTag.FormID refer back to it.
        /// </summary>
        public long FormID { get; set; }
        public string Title { get; set; }
        public Nullable<long> WorkflowID { get; set; }
        public Nullable<long> EntityID { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsBaseFieldsOnly { get; set; }
        /// <summary>
        /// Virtual so Entity Framework can override the navigation collections.
        /// </summary>
        public virtual ICollection<FormTemplate> FormTemplates { get; set; }
        public virtual ICollection<FormTag> FormTags { get; set; }
        #endregion
    }
}
