/*
 * Entity for one tag attached to a form through FormID, with text, a cancelled flag and two
 * optional short codes.
 */
using System;

namespace Lannera.Afx.Services.Forms.Entities
{
    public class FormTag
    {
        #region Constructors and finalisers
        public FormTag()
        {
        }
        #endregion

        #region Properties
        public long FormTagID { get; set; }
        public long FormID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
        public Nullable<short> FormTagTypeID { get; set; }
        public Nullable<short> ReviewRequiredByRoleID { get; set; }
        /// <summary>
        /// Navigation back to the owning form; its FormID should equal this tag's FormID.
        /// </summary>
        public virtual Form Form { get; set; }
        #endregion
    }
}
