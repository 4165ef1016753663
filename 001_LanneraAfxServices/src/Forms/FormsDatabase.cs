/*
 * Data access over FormContext for checklists, hyperlinks, forms and their templates. Most read
 * methods return LINQ queries on the context, filtered by entity and item ids, and leave out
 * cancelled rows. Write methods call stored procedures and pass the current web user's lower-cased
 * name. The hyperlink write methods catch exceptions and report failure as message text instead of
 * throwing. GetActiveFormTemplate loads a template with its sections and fields in one query, then
 * sorts them in memory.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using Lannera.Afx.Services.Performance.Entities;
using Lannera.Afx.Services.Notifications;
using Lannera.Afx.ComponentModel;
using System.Web;
using Lannera.Afx.Services.Forms.Entities;

namespace Lannera.Afx.Services.Forms
{
    public class FormsDatabase : Afx.ComponentModel.Database<FormContext>
    {
        public FormsDatabase() : base(new FormContext())
        {
        }

        #region Properties
        /// <summary>
        /// The authenticated user's name in lower case, or an empty string when the request has no
        /// authenticated user. The stored-procedure calls below pass it as the acting user.
        /// </summary>
        public string UserName
        {
            get
            {
                return ((HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated) ? HttpContext.Current.User.Identity.Name.ToLower() : "");
            }
        }
        #endregion

        #region Checklist methods
        /// <summary>
        /// Runs the upsert procedure once per result, in list order. Every call uses the itemID
        /// argument, while each result supplies its own EntityID. An empty list makes no calls.
        /// SingleOrDefault reads each call's result and throws if more than one row comes back.
        /// </summary>
        public void UpdateChecklistResults(List<ChecklistResult> results, long itemID)
        {
            foreach (var result in results)
                Context.Pr_ChecklistResultUpsert(result.EntityID, itemID, result.ChecklistTemplateQuestionID, result.Result, result.Comments, UserName).SingleOrDefault();
        }

        public IEnumerable<ChecklistTemplate> GetChecklistTemplates(int entityID, long itemID, short checklistTemplateStatusID)
        {
            // Returned unexecuted; the database is queried each time the result is enumerated.
            return Context.ChecklistTemplates.Where(q => q.EntityID == entityID && q.ItemID == itemID && q.ChecklistTemplateStatusID == checklistTemplateStatusID);
        }

        public IEnumerable<ChecklistTemplateQuestion> GetChecklistTemplateQuestions(long checklistTemplateID)
        {
            return Context.ChecklistTemplateQuestions.Where(q => q.ChecklistTemplateID == checklistTemplateID && q.IsCancelled == false).OrderBy(q => q.OrderBy);
        }

        public IEnumerable<ChecklistTemplateQuestion> GetChecklistTemplateQuestionsAll(int entityID, long itemID)
        {
            // Limited to questions whose template is active.
            return Context.ChecklistTemplateQuestions.Include("ChecklistTemplate").Where(q => q.ChecklistTemplate.EntityID == entityID && q.ChecklistTemplate.ItemID == itemID && q.ChecklistTemplate.ChecklistTemplateStatusID == (short)ChecklistTemplateStatusEnum.Active && q.IsCancelled == false).OrderBy(q => q.OrderBy);
        }

        /// <summary>
        /// Loads the questions and their templates with the results, and orders results by question
        /// order. Cancelled questions are left out.
        /// </summary>
        public IEnumerable<ChecklistResult> GetChecklistResults(int entityID, long itemID)
        {
            // Results of questions whose CaptureFieldID is 4 or 5 are rewritten below as dates.
            int[] captureFieldDate = { 4, 5 };
            var result = Context.ChecklistResults.Include("ChecklistTemplateQuestion").Include("ChecklistTemplateQuestion.ChecklistTemplate").Where(q => q.EntityID == entityID && q.ItemID == itemID && q.ChecklistTemplateQuestion.IsCancelled == false).OrderBy(q => q.ChecklistTemplateQuestion.OrderBy);
            foreach (var checklist in result)
            {
                if (captureFieldDate.Contains((int)checklist.ChecklistTemplateQuestion.CaptureFieldID))
                {
                    // A non-null result containing "T" is parsed with Convert.ToDateTime and
                    // rewritten in the current culture's "G" pattern. Other values, including
                    // null, are left unchanged. A value that does not parse throws
                    // FormatException.
                    if (checklist.Result != null && checklist.Result.Contains("T"))
                        checklist.Result = Convert.ToDateTime(checklist.Result).ToString("G");
                }
            }
            return result;
        }

        public ChecklistResult GetChecklistResult(long checklistResultID)
        {
            // Includes the question. Returns null when no result has this id.
            return Context.ChecklistResults.Include("ChecklistTemplateQuestion").Where(a => a.ChecklistResultID == checklistResultID).FirstOrDefault();
        }

        public IEnumerable<CaptureField> GetCaptureFields()
        {
            return Context.CaptureFields.Where(q => q.IsCancelled == false);
        }

        public IEnumerable<ChecklistTemplateStatus> GetChecklistTemplateStatuses()
        {
            return Context.ChecklistTemplateStatuses.Where(q => q.IsCancelled == false);
        }
        #endregion

        #region HyperLink methods
        /// <summary>
        /// Returns the new id paired with an error message that is empty on success. If the
        /// procedure returns 42, the result is (42, ""). If it returns -1 or no value, the result
        /// is (-1, a generic unknown-error message). If it throws, the result is (-1, the message
        /// of the inner exception, or of the exception itself when there is none).
        /// </summary>
        public KeyValuePair<long, string> CreateHyperLink(int entityID, long itemID, string title, string description, string url, string thumbnailUrl, bool openInNewWindow)
        {
            KeyValuePair<long, string> result;
            try
            {
                long? id = Context.Pr_HyperLinkCreate(entityID, itemID, title, description, url, thumbnailUrl, openInNewWindow, UserName).SingleOrDefault();
                result = (id.HasValue ? new KeyValuePair<long, string>(id.Value, (id.Value != -1 ? string.Empty : "Unknown error occured")) : new KeyValuePair<long, string>(-1, "Unknown error occured"));
            }
            catch (Exception ex)
            {
                result = new KeyValuePair<long, string>(-1, (ex.InnerException ?? ex).Message);
            }

            return result;
        }

        public string UpdateHyperLink(long hyperLinkID, string title, string description, string url, string thumbnailUrl, bool openInNewWindow)
        {
            string result;
            try
            {
                bool? ok = Context.Pr_HyperLinkUpdate(hyperLinkID, title, description, url, thumbnailUrl, openInNewWindow, UserName).SingleOrDefault();
                // True gives an empty string. False or no value gives the generic message, so
                // callers test for an empty string to detect success.
                result = (ok.HasValue) ? (ok.Value ? string.Empty : "Unknown error occured") : "Unknown error occured";
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
            }

            return result;
        }

        public string DeleteHyperLink(long hyperLinkID)
        {
            string result;
            try
            {
                bool? ok = Context.Pr_HyperLinkDelete(hyperLinkID, UserName).SingleOrDefault();
                // Same result rule as UpdateHyperLink: an empty string means the procedure
                // returned true.
                result = (ok.HasValue) ? (ok.Value ? string.Empty : "Unknown error occured") : "Unknown error occured";
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
            }

            return result;
        }

        public HyperLink GetHyperlink(long hyperLinkID)
        {
            // Loads the creating user with the link. Returns null when the id is not found.
            return Context.HyperLinks.Include("UserCreatedBy").Where(a => a.HyperLinkID == hyperLinkID).FirstOrDefault();
        }

        public IEnumerable<HyperLink> GetHyperlinks(int entityID, long itemID)
        {
            // Only non-cancelled links of this entity and item. The creating user is included.
            return Context.HyperLinks.Include("UserCreatedBy").Where(q => q.EntityID == entityID && q.ItemID == itemID && q.IsCancelled == false);
        }
        #endregion

        #region FormTemplate methods
        public Form GetFormForWorkflow(long workflowID)
        {
            // With no ordering, which form is returned is unspecified when several share a
            // workflow id. Returns null if none matches.
            return Context.Forms.Where(q => q.WorkflowID == workflowID).FirstOrDefault();
        }

        public FormTemplate GetActiveFormTemplate(long formID)
        {
            // Sections and their fields are loaded in the same query as the template and its form.
            // The first template of the form with status 1 is taken.
            FormTemplate formTemplate =
                Context.FormTemplates
                    .Include("Form")
                    .Include("FormTemplateSections")
                    .Include("FormTemplateSections.FormTemplateSectionFields")
                    .Where(q => q.FormID == formID && q.FormTemplateStatusID == 1)
                    .FirstOrDefault()
                    ;

            // A form with no status-1 template gives null before any sorting.
            if (formTemplate == null) return null;

            // Sections and fields are sorted in memory because Include gives no ordering.
            formTemplate.FormTemplateSections = formTemplate.FormTemplateSections.OrderBy(a=>a.OrderBy).ToList();
            foreach (var section in formTemplate.FormTemplateSections)
            {
                // Each section's field collection is replaced by a sorted List, as the section
                // collection is above.
                section.FormTemplateSectionFields = section.FormTemplateSectionFields.OrderBy(a => a.OrderBy).ToList();
            }

            return formTemplate;
        }
        #endregion

        #region FormTag methods
        public FormTag GetFormTag(long formTagID)
        {
            return Context.FormTags.Where(tag => tag.FormTagID == formTagID).FirstOrDefault();
        }
        #endregion

        #region FormTemplateSectionField methods
        public IEnumerable<FormTemplateSectionField> GetFormTemplateSectionFields()
        {
            // Identity Select: the whole table is returned as an unfiltered, deferred query.
            return Context.FormTemplateSectionFields.Select(tag => tag);
        }
        #endregion

        #region FormTemplateDocumentCheck methods
        public IEnumerable<FormTemplateDocumentCheck> GetFormTemplateDocumentChecks()
        {
            // Also the whole table, unfiltered and deferred.
            return Context.FormTemplateDocumentChecks.Select(tag => tag);
        }
        #endregion
    }
}
