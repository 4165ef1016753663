/*
 * Exercises FormsDatabase against rows seeded with raw SQL: checklist templates, questions and
 * results; the capture-field and template-status lookups; hyperlink create, update and delete,
 * including how a link serializes; and form templates with their sections, fields, tags and
 * document checks. Each test seeds its own rows through Insert, then asserts what the read methods
 * return. Several reads use a fresh FormsDatabase rather than the one that wrote. Hyperlink writes
 * report success as an empty string and failure as a -1 key or an error message; the tests check
 * the failure cases after Db.SignIn(null).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Lannera.Afx.Services.Forms;
using Lannera.Afx.Services.Forms.Entities;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class FormsTests
    {
        /// <summary>
        /// Casts whatever Db.Scalar returns to long with an unboxing cast. Anything not boxed as a
        /// long throws InvalidCastException, and a null throws NullReferenceException. So every
        /// statement passed here must end in RETURNING a key of that type.
        /// </summary>
        private static long Insert(string sql, params object[] values)
        {
            return (long)Db.Scalar(sql, values);
        }

        /// <summary>
        /// Seeds an active-titled template (status 2) and a pending one (status 1) on the same
        /// entity 11 and item. The active one gets three questions, one of them cancelled, and the
        /// pending one gets one. The reads are expected to return only the active template and its
        /// uncancelled questions, sorted by OrderBy.
        /// </summary>
        [Fact]
        public void ChecklistTemplatesQuestionsAndResults()
        {
            string userName;
            Db.NewUser(out userName);
            Db.SignIn(userName);
            long itemID = Db.NewItem();
            long active = Insert("INSERT INTO Form.ChecklistTemplates (EntityID, ItemID, ChecklistTemplateStatusID, ChecklistTitle) VALUES (11, @p0, 2, 'Active') RETURNING ChecklistTemplateID", itemID);
            long pending = Insert("INSERT INTO Form.ChecklistTemplates (EntityID, ItemID, ChecklistTemplateStatusID, ChecklistTitle) VALUES (11, @p0, 1, 'Pending') RETURNING ChecklistTemplateID", itemID);
            string question = "INSERT INTO Form.ChecklistTemplateQuestions (ChecklistTemplateID, CaptureFieldID, Question, OrderBy, IsCancelled) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING ChecklistTemplateQuestionID";
            // When? (OrderBy 2) is inserted before OK? (OrderBy 1), so the expected order OK?,
            // When? shows the reads sort by OrderBy, not by insertion.
            long when = Insert(question, active, (short)4, "When?", 2L, false);
            long ok = Insert(question, active, (short)2, "OK?", 1L, false);
            // Cancelled with OrderBy 0, so it would come first in both question reads if it were
            // returned.
            Insert(question, active, (short)1, "Gone?", 0L, true);
            // Uncancelled but on the status-1 template; its absence from
            // GetChecklistTemplateQuestionsAll shows that read filters on template status as well
            // as IsCancelled.
            Insert(question, pending, (short)1, "Later?", 0L, false);
            var forms = new FormsDatabase();

            Assert.Equal("Active", forms.GetChecklistTemplates(11, itemID, 2).Single().ChecklistTitle);
            Assert.Equal(new[] { ok, when }, forms.GetChecklistTemplateQuestions(active).Select(q => q.ChecklistTemplateQuestionID));
            var all = forms.GetChecklistTemplateQuestionsAll(11, itemID).ToList();
            Assert.Equal(new[] { "OK?", "When?" }, all.Select(q => q.Question));
            // Each question from the all-questions read is expected to carry its ChecklistTemplate
            // navigation, loaded with the title.
            Assert.All(all, q => Assert.Equal("Active", q.ChecklistTemplate.ChecklistTitle));

            // The first call saves two answers. The second sends only OK? again, with a new answer
            // and a comment. The read below expects exactly two results, so the second save must
            // replace the earlier yes rather than add a row.
            forms.UpdateChecklistResults(new List<ChecklistResult>
            {
                new ChecklistResult { EntityID = 11, ChecklistTemplateQuestionID = ok, Result = "yes" },
                new ChecklistResult { EntityID = 11, ChecklistTemplateQuestionID = when, Result = "2020-01-05T14:30:00" }
            }, itemID);
            forms.UpdateChecklistResults(new List<ChecklistResult> { new ChecklistResult { EntityID = 11, ChecklistTemplateQuestionID = ok, Result = "no", Comments = "later" } }, itemID);

            var results = new FormsDatabase().GetChecklistResults(11, itemID).ToList();
            // The date answer is read back as DateTime.ToString("G"), so the expected text follows
            // the current culture. For example, under en-US "2020-01-05T14:30:00" becomes
            // "1/5/2020 2:30:00 PM". Results are expected in the OK?, When? order.
            Assert.Equal(new[] { "no", new DateTime(2020, 1, 5, 14, 30, 0).ToString("G") }, results.Select(r => r.Result));
            Assert.Equal("later", results[0].Comments);
            // Fetching a single result by its ID is expected to load its ChecklistTemplateQuestion
            // navigation.
            Assert.Equal("OK?", new FormsDatabase().GetChecklistResult(results[0].ChecklistResultID).ChecklistTemplateQuestion.Question);
        }

        /// <summary>
        /// Depends on seeded lookup rows: five capture fields are expected, and the status
        /// descriptions must match the ChecklistTemplateStatusEnum names.
        /// </summary>
        [Fact]
        public void LookupsLeaveOutCancelledRows()
        {
            var forms = new FormsDatabase();

            Assert.Equal(5, forms.GetCaptureFields().Count());
            // Enum.GetNames lists names in ascending value order, and the statuses are sorted by
            // ID before comparing. So each enum value must equal its status row's ID, and each
            // name must equal that row's description.
            Assert.Equal(Enum.GetNames(typeof(ChecklistTemplateStatusEnum)), forms.GetChecklistTemplateStatuses().OrderBy(s => s.ChecklistTemplateStatusID).Select(s => s.Description));
        }

        [Fact]
        public void CreateUpdateAndDeleteHyperLinks()
        {
            string userName;
            long userID = Db.NewUser(out userName);
            Db.SignIn(userName);
            long itemID = Db.NewItem();
            var forms = new FormsDatabase();

            // The result is a pair: Key holds the new ID and Value holds error text, which is
            // empty on success.
            var first = forms.CreateHyperLink(12, itemID, "Home", "Start here", "http://example.com/", null, true);
            // Created second on the same entity and item, so it is expected to get OrderBy 2.
            var second = forms.CreateHyperLink(12, itemID, "Help", null, "http://example.com/help", null, false);
            Assert.Equal("", first.Value);
            // UpdateHyperLink also returns an empty string on success. The trailing false is read
            // back as OpenInNewWindow below.
            Assert.Equal("", forms.UpdateHyperLink(first.Key, "Home page", "Start", "http://example.com/home", "http://example.com/t.png", false));

            var link = new FormsDatabase().GetHyperlink(first.Key);
            Assert.Equal("Home page", link.Title);
            Assert.False(link.OpenInNewWindow);
            // The creator is expected to be the user whose name was passed to Db.SignIn before the
            // create.
            Assert.Equal(userID, link.UserCreatedBy.UserID);
            // Proxies override the navigation properties without their ScriptIgnore, so a page serializes plain entities.
            var plain = new FormsDatabase();
            plain.Context.Configuration.ProxyCreationEnabled = false;
            // The JSON must include the creator's user name, reached through the UserCreatedBy
            // navigation. PasswordHash and FingerprintTemplate must stay out of it.
            string json = new JavaScriptSerializer().Serialize(plain.GetHyperlink(first.Key));
            Assert.Contains(userName, json);
            Assert.DoesNotContain("PasswordHash", json);
            Assert.DoesNotContain("FingerprintTemplate", json);
            Assert.Equal(2, new FormsDatabase().GetHyperlink(second.Key).OrderBy);

            // After the first link is deleted, only the second is listed for entity 12 and this
            // item.
            Assert.Equal("", forms.DeleteHyperLink(first.Key));
            Assert.Equal(new[] { second.Key }, new FormsDatabase().GetHyperlinks(12, itemID).Select(h => h.HyperLinkID));

            // With the sign-in set to null, writes fail without throwing: create returns key -1,
            // and delete returns the literal "Unknown error occured".
            Db.SignIn(null);
            Assert.Equal(-1, forms.CreateHyperLink(12, itemID, "x", null, "x", null, false).Key);
            Assert.Equal("Unknown error occured", forms.DeleteHyperLink(second.Key));
        }

        /// <summary>
        /// Seeds a form linked to a workflow item with two templates: one with status 2 and no
        /// Version, and then one with status 1 and Version 2. GetActiveFormTemplate is expected to
        /// return the status 1 template, with its Form loaded and its sections and fields sorted by
        /// OrderBy.
        /// </summary>
        [Fact]
        public void FormTemplatesWithSectionsFieldsTagsAndChecks()
        {
            long workflowID = Db.NewItem();
            long formID = Insert("INSERT INTO Form.Forms (Title, WorkflowID) VALUES ('Claim', @p0) RETURNING FormID", workflowID);
            Insert("INSERT INTO Form.FormTemplates (FormID, FormTemplateStatusID) VALUES (@p0, 2) RETURNING FormTemplateID", formID);
            long templateID = Insert("INSERT INTO Form.FormTemplates (FormID, FormTemplateStatusID, Version) VALUES (@p0, 1, 2) RETURNING FormTemplateID", formID);
            string section = "INSERT INTO Form.FormTemplateSections (FormTemplateID, Title, OrderBy) VALUES (@p0, @p1, @p2) RETURNING FormTemplateSectionID";
            // Second is inserted before First, so the expected First, Second order comes from
            // OrderBy.
            long second = Insert(section, templateID, "Second", (short)2);
            long first = Insert(section, templateID, "First", (short)1);
            string field = "INSERT INTO Form.FormTemplateSectionFields (FormTemplateSectionID, CaptureFieldID, FieldName, OrderBy) VALUES (@p0, 1, @p1, @p2) RETURNING FormTemplateSectionFieldID";
            Insert(field, first, "b", 2L);
            long fieldID = Insert(field, first, "a", 1L);
            // Field c belongs to the other section, so the first section's field list must hold
            // only a and b, in OrderBy order.
            Insert(field, second, "c", 1L);
            long tagID = Insert("INSERT INTO Form.FormTags (FormID, Title) VALUES (@p0, 'Urgent') RETURNING FormTagID", formID);
            long documentID = Insert("INSERT INTO Form.FormTemplateDocuments (FormTemplateID, DocumentTypeID) VALUES (@p0, 1) RETURNING FormTemplateDocumentID", templateID);
            long checkID = Insert("INSERT INTO Form.FormTemplateDocumentChecks (FormTemplateDocumentID, Title) VALUES (@p0, 'Signed') RETURNING FormTemplateDocumentCheckID", documentID);
            var forms = new FormsDatabase();

            Assert.Equal(formID, forms.GetFormForWorkflow(workflowID).FormID);
            var template = forms.GetActiveFormTemplate(formID);
            Assert.Equal(templateID, template.FormTemplateID);
            Assert.Equal("Claim", template.Form.Title);
            // A form with no templates gives null rather than throwing.
            Assert.Null(forms.GetActiveFormTemplate(Insert("INSERT INTO Form.Forms (Title) VALUES ('Draft') RETURNING FormID")));
            Assert.Equal(new[] { "First", "Second" }, template.FormTemplateSections.Select(s => s.Title));
            Assert.Equal(new[] { "a", "b" }, template.FormTemplateSections.First().FormTemplateSectionFields.Select(f => f.FieldName));
            Assert.Equal("Urgent", forms.GetFormTag(tagID).Title);
            // GetFormTemplateSectionFields and GetFormTemplateDocumentChecks take no filter, so
            // the test picks out its own row by ID among any others in the database.
            Assert.Equal("a", forms.GetFormTemplateSectionFields().Single(f => f.FormTemplateSectionFieldID == fieldID).FieldName);
            Assert.Equal("Signed", forms.GetFormTemplateDocumentChecks().Single(c => c.FormTemplateDocumentCheckID == checkID).Title);
            // An ID one million past the seeded workflow item is expected to have no form, so the
            // result is null.
            Assert.Null(forms.GetFormForWorkflow(workflowID + 1000000));
        }
    }
}
