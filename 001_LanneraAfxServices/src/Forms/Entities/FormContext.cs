/*
 * Entity Framework context over the forms database that exposes one DbSet per entity class for
 * queries and tracked changes. It also has four wrappers that run stored procedures through the
 * underlying ObjectContext. Its connection comes from the configuration entry named FormContext,
 * and the model is expected to come from that mapping, not from code, so OnModelCreating refuses
 * to build one. Each wrapper turns every argument into a named ObjectParameter, typed even when
 * null, and hands them to ExecuteFunction, which returns the procedure's rows as nullable scalars.
 */
namespace Lannera.Afx.Services.Forms.Entities
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    
    public class FormContext : DbContext
    {
        /// <summary>
        /// The name= form makes Entity Framework look up the connection string in the application
        /// configuration and fail if that entry is absent, rather than treating the text as a
        /// database name.
        /// </summary>
        public FormContext()
            : base("name=FormContext")
        {
        }
    
        /// <summary>
        /// Entity Framework calls this only when it has to build the model by Code First, which
        /// happens if the connection string carries no mapping metadata; throwing here stops the
        /// context from quietly using a model inferred from these classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<CaptureField> CaptureFields { get; set; }
        public DbSet<ChecklistResult> ChecklistResults { get; set; }
        public DbSet<ChecklistTemplateQuestion> ChecklistTemplateQuestions { get; set; }
        public DbSet<ChecklistTemplate> ChecklistTemplates { get; set; }
        public DbSet<ChecklistTemplateStatus> ChecklistTemplateStatuses { get; set; }
        public DbSet<HyperLinkUser> HyperLinkUsers { get; set; }
        public DbSet<HyperLink> HyperLinks { get; set; }
        public DbSet<Form> Forms { get; set; }
        public DbSet<FormTemplateDocumentCheck> FormTemplateDocumentChecks { get; set; }
        public DbSet<FormTemplateDocument> FormTemplateDocuments { get; set; }
        public DbSet<FormTemplate> FormTemplates { get; set; }
        public DbSet<FormTemplateSectionField> FormTemplateSectionFields { get; set; }
        public DbSet<FormTemplateSection> FormTemplateSections { get; set; }
        public DbSet<FormTag> FormTags { get; set; }

        /// <summary>
        /// Runs Pr_ChecklistResultUpsert for one checklist answer and returns its rows of nullable
        /// longs; an ObjectResult can be enumerated only once, so a caller that needs the value
        /// more than once should copy it first, for example with FirstOrDefault.
        /// </summary>
        public virtual ObjectResult<Nullable<long>> Pr_ChecklistResultUpsert(Nullable<int> entityID, Nullable<long> itemID, Nullable<long> checklistTemplateQuestionID, string result, string comments, string checklistResultByUserName)
        {
            // A null ID still needs a parameter with a declared type: entityID = null gives
            // EntityID with no value and type int, so the procedure receives a typed database
            // null, while entityID = 7 gives EntityID = 7.
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            var checklistTemplateQuestionIDParameter = checklistTemplateQuestionID.HasValue ?
                new ObjectParameter("ChecklistTemplateQuestionID", checklistTemplateQuestionID) :
                new ObjectParameter("ChecklistTemplateQuestionID", typeof(long));
    
            // Strings follow the same rule with a null test instead of HasValue; an empty string
            // is not null, so it is sent as an empty value and not as a database null.
            var resultParameter = result != null ?
                new ObjectParameter("Result", result) :
                new ObjectParameter("Result", typeof(string));
    
            var commentsParameter = comments != null ?
                new ObjectParameter("Comments", comments) :
                new ObjectParameter("Comments", typeof(string));
    
            var checklistResultByUserNameParameter = checklistResultByUserName != null ?
                new ObjectParameter("ChecklistResultByUserName", checklistResultByUserName) :
                new ObjectParameter("ChecklistResultByUserName", typeof(string));
    
            // ExecuteFunction matches the function name and each ObjectParameter name against the
            // function import in the model, so renaming either side without the other makes the
            // call throw at run time.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<long>>("Pr_ChecklistResultUpsert", entityIDParameter, itemIDParameter, checklistTemplateQuestionIDParameter, resultParameter, commentsParameter, checklistResultByUserNameParameter);
        }
    
        /// <summary>
        /// Creates a link row for an entity and item through Pr_HyperLinkCreate and yields the
        /// procedure's nullable long rows, subject to the same single enumeration.
        /// </summary>
        public virtual ObjectResult<Nullable<long>> Pr_HyperLinkCreate(Nullable<int> entityID, Nullable<long> itemID, string title, string description, string url, string thumbnailUrl, Nullable<bool> openInNewWindow, string hyperLinkByUserName)
        {
            var entityIDParameter = entityID.HasValue ?
                new ObjectParameter("EntityID", entityID) :
                new ObjectParameter("EntityID", typeof(int));
    
            var itemIDParameter = itemID.HasValue ?
                new ObjectParameter("ItemID", itemID) :
                new ObjectParameter("ItemID", typeof(long));
    
            var titleParameter = title != null ?
                new ObjectParameter("Title", title) :
                new ObjectParameter("Title", typeof(string));
    
            var descriptionParameter = description != null ?
                new ObjectParameter("Description", description) :
                new ObjectParameter("Description", typeof(string));
    
            var urlParameter = url != null ?
                new ObjectParameter("Url", url) :
                new ObjectParameter("Url", typeof(string));
    
            var thumbnailUrlParameter = thumbnailUrl != null ?
                new ObjectParameter("ThumbnailUrl", thumbnailUrl) :
                new ObjectParameter("ThumbnailUrl", typeof(string));
    
            // The nullable bool uses HasValue like the IDs, so an unspecified openInNewWindow
            // becomes a bool-typed database null rather than false.
            var openInNewWindowParameter = openInNewWindow.HasValue ?
                new ObjectParameter("OpenInNewWindow", openInNewWindow) :
                new ObjectParameter("OpenInNewWindow", typeof(bool));
    
            var hyperLinkByUserNameParameter = hyperLinkByUserName != null ?
                new ObjectParameter("HyperLinkByUserName", hyperLinkByUserName) :
                new ObjectParameter("HyperLinkByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<long>>("Pr_HyperLinkCreate", entityIDParameter, itemIDParameter, titleParameter, descriptionParameter, urlParameter, thumbnailUrlParameter, openInNewWindowParameter, hyperLinkByUserNameParameter);
        }
    
        /// <summary>
        /// Deletes by link ID with the acting user's name and yields nullable bool rows; the
        /// procedure works outside the DbSets, so HyperLink objects already tracked by this context
        /// are not refreshed by the call.
        /// </summary>
        public virtual ObjectResult<Nullable<bool>> Pr_HyperLinkDelete(Nullable<long> hyperLinkID, string hyperLinkByUserName)
        {
            var hyperLinkIDParameter = hyperLinkID.HasValue ?
                new ObjectParameter("HyperLinkID", hyperLinkID) :
                new ObjectParameter("HyperLinkID", typeof(long));
    
            var hyperLinkByUserNameParameter = hyperLinkByUserName != null ?
                new ObjectParameter("HyperLinkByUserName", hyperLinkByUserName) :
                new ObjectParameter("HyperLinkByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_HyperLinkDelete", hyperLinkIDParameter, hyperLinkByUserNameParameter);
        }
    
        /// <summary>
        /// Passes every editable link column in one call, each argument going through even when
        /// null, so a null title reaches the procedure as a database null instead of being skipped.
        /// </summary>
        public virtual ObjectResult<Nullable<bool>> Pr_HyperLinkUpdate(Nullable<long> hyperLinkID, string title, string description, string url, string thumbnailUrl, Nullable<bool> openInNewWindow, string hyperLinkByUserName)
        {
            var hyperLinkIDParameter = hyperLinkID.HasValue ?
                new ObjectParameter("HyperLinkID", hyperLinkID) :
                new ObjectParameter("HyperLinkID", typeof(long));
    
            var titleParameter = title != null ?
                new ObjectParameter("Title", title) :
                new ObjectParameter("Title", typeof(string));
    
            var descriptionParameter = description != null ?
                new ObjectParameter("Description", description) :
                new ObjectParameter("Description", typeof(string));
    
            var urlParameter = url != null ?
                new ObjectParameter("Url", url) :
                new ObjectParameter("Url", typeof(string));
    
            var thumbnailUrlParameter = thumbnailUrl != null ?
                new ObjectParameter("ThumbnailUrl", thumbnailUrl) :
                new ObjectParameter("ThumbnailUrl", typeof(string));
    
            var openInNewWindowParameter = openInNewWindow.HasValue ?
                new ObjectParameter("OpenInNewWindow", openInNewWindow) :
                new ObjectParameter("OpenInNewWindow", typeof(bool));
    
            var hyperLinkByUserNameParameter = hyperLinkByUserName != null ?
                new ObjectParameter("HyperLinkByUserName", hyperLinkByUserName) :
                new ObjectParameter("HyperLinkByUserName", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<bool>>("Pr_HyperLinkUpdate", hyperLinkIDParameter, titleParameter, descriptionParameter, urlParameter, thumbnailUrlParameter, openInNewWindowParameter, hyperLinkByUserNameParameter);
        }
    }
}
