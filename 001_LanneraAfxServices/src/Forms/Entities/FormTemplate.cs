/*
 * Entity for one version of a form's template, holding status, version number, audit fields, and
 * child documents and sections. The constructor gives both child collections empty HashSets.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Forms.Entities
{
	public class FormTemplate
	{
		#region Constructors and finalisers
		public FormTemplate()
		{
			FormTemplateDocuments = new HashSet<FormTemplateDocument>();
            FormTemplateSections = new HashSet<FormTemplateSection>();
		}
		#endregion

		#region Properties
		public long FormTemplateID { get; set; }
		public long FormID { get; set; }
		/// <summary>
		/// Compared with 1 by FormsDatabase.GetActiveFormTemplate when it selects the template to
		/// load.
		/// </summary>
		public short FormTemplateStatusID { get; set; }
		public short Version { get; set; }
		public long CreatedByID { get; set; }
		public DateTime CreatedDate { get; set; }
		public long UpdatedByID { get; set; }
		public DateTime UpdatedDate { get; set; }
		/// <summary>
		/// Leaves the Form back-reference out of JavaScriptSerializer output; serializing it would
		/// lead back through Form.FormTemplates into this template again.
		/// </summary>
		[ScriptIgnore]
		public virtual Form Form { get; set; }
		public virtual ICollection<FormTemplateDocument> FormTemplateDocuments { get; set; }
		public virtual ICollection<FormTemplateSection> FormTemplateSections { get; set; }
		#endregion
	}
}
