/*
 * Stores and retrieves document files for records identified by an entity ID and an item ID.
 * Metadata rows live in the DocumentContext database, and the file bytes live in the document's
 * store location, which is either a SharePoint list or a SQL database. UploadFile first resolves
 * the location and mime type. It then updates a matching document or inserts a new one, saves so
 * the row has an ID, writes the bytes through Upload and records an audit entry. GetDocumentObject
 * reads the row with its location and mime type, and Download pulls the bytes back from the same
 * store. SharePoint folders are named from the entity's folder prefix plus the padded item ID, so
 * changing an item ID renames the folder before the rows are rewritten. Deleting only sets
 * IsCancelled, and the listing query skips cancelled rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Services.Audits;
using Lannera.Afx.Services.Documents.Entities;
using Lannera.Afx.Services.SharePoint;
using System.Net;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;


namespace Lannera.Afx.Services.Documents
{
    public class DocumentsDatabase : Database<DocumentContext>
    {
        /// <summary>
        /// Mime type row used when the uploaded content type has no row of its own; see
        /// GetDocumentMimeType.
        /// </summary>
        private const string DefaultMimeType = "application/octet-stream";
		/// <summary>
		/// Digit count that positive item IDs are zero-padded to in SharePoint folder names.
		/// </summary>
		private const int ItemNumberWidth = 7;

        /// <summary>
        /// Each instance is built over a new DocumentContext, so entities it loads are tracked by
        /// that context only.
        /// </summary>
        public DocumentsDatabase()
            : base(new DocumentContext())
        {
        }

        /// <summary>
        /// Both lookups below throw before anything is written, so an unknown location or an
        /// unsupported content type leaves no row behind.
        /// </summary>
        public Document UploadFile(long uploadedByID, string uploadedByUserName, long documentID, int entityID, long itemID, short documentTypeID, long documentStoreLocationID, 
                string fileName, string contentType, byte[] content)
        {
            DocumentStoreLocation documentStoreLocation = GetDocumentStoreLocation(documentStoreLocationID);
            if (documentStoreLocation == null)
                throw new ArgumentOutOfRangeException("documentStoreLocationID", "Invalid document store location ID");

            DocumentMimeType mimeType = GetDocumentMimeType(contentType);
            if (mimeType == null)
                throw new ArgumentOutOfRangeException("contentType", "The file mime type is not supported by the file store.");


            Document doc;
            // A positive documentID targets that document; otherwise a non-cancelled upload with
            // the same file name (compared case-insensitively), type and location is overwritten,
            // so uploading "Report.PDF" again replaces "report.pdf".
            if (documentID > 0)
                doc = GetDocuments(entityID, itemID).FirstOrDefault(d => d.DocumentID == documentID);
            else
                doc = GetDocuments(entityID, itemID).FirstOrDefault(d => d.Description.ToLower() == fileName.ToLower() && d.DocumentTypeID==documentTypeID && d.DocumentStoreLocationID == documentStoreLocationID);

            if (doc != null)
            {
                // Description takes the new fileName, which is also the name Upload writes the
                // file under.
                doc.UpdatedByID = uploadedByID;
                doc.UpdatedDate = DateTime.Now;
                doc.Description = fileName;
                doc.DocumentMimeTypeID = mimeType.DocumentMimeTypeID;
                Update(doc);
                Save();

                // If the store write fails, Upload cancels this existing document too and
                // rethrows.
                Upload(doc, uploadedByUserName, content);
            }
            else
            {
                // Only -1 creates a new document; any other unmatched ID, such as 0 or an unknown
                // positive ID, inserts nothing and the method returns null after writing the audit
                // entry.
                if (documentID == -1)
                {
                    DocumentType documentType = GetDocumentType(documentTypeID);

                    doc = new Document
                    {
                        IsCancelled = false,
                        CreatedByID = uploadedByID,
                        CreatedDate = DateTime.Now,
                        EntityID = entityID,
                        ItemID = itemID,
                        DocumentTypeID = documentTypeID,
                        DocumentStoreLocationID = documentStoreLocation.DocumentStoreLocationID,
                        DocumentMimeTypeID = mimeType.DocumentMimeTypeID,
                        Title = documentType.Description,
                        Description = fileName,
                        UpdatedByID = uploadedByID,
                        UpdatedDate = DateTime.Now
                    };
                    // Save must run before Upload so the row exists with the DocumentID that the
                    // SQL store and a later cancel rely on.
                    Insert(doc);
                    Save();

                    // Upload reads doc.DocumentMimeType and doc.DocumentStoreLocation, so those
                    // navigation properties must be filled by this point.
                    Upload(doc, uploadedByUserName, content);
                }
            }

            // Reached only when no exception escaped, so a failed store write leaves no audit
            // entry.
            AuditsDatabase audits = new AuditsDatabase();
            audits.WriteEntry(uploadedByID, "Application", "Updated", @"Uploaded document " + fileName, false, false, entityID, itemID);

            return doc;
        }

        public Document GetDocument(long documentID)
        {
            return GetByID<Document>(documentID);
        }

        public IEnumerable<DocumentStore> GetDocumentStores(long documentID)
        {
            // Includes each store row's Document; the query runs only when it is enumerated.
            return Context.DocumentStores.Include("Document").Where(q => q.DocumentID == documentID);
        }

        public void UpdateDocumentItemID(long updatedByID, long entityID, long oldItemID, long newItemID)
        {
            // Only the first matching row is read, and its store location alone decides whether a
            // folder rename happens; when no document has the old item ID, nothing is changed.
            Document doc = Get<Document>(d => d.EntityID == entityID && d.ItemID == oldItemID, null, "DocumentStoreLocation").FirstOrDefault();
            if (doc == null)
                return;


            DocumentStoreLocation documentStoreLocation = doc.DocumentStoreLocation;
            // A SharePoint store names its folders from the item ID, so the folder must be renamed
            // to follow it.
            if ((DocumentStoreTypeEnum)documentStoreLocation.DocumentStoreTypeID == DocumentStoreTypeEnum.SharePoint2010)
            {
                DocumentEntity documentEntity = GetDocumentEntity(entityID);
                string fileOldFolder = GetFolderName(documentEntity, oldItemID);
                string fileNewFolder = GetFolderName(documentEntity, newItemID);

                // Anonymous uses the default credentials; any other auth type uses the stored user,
                // password and domain.
                using (SPListService service = ((LocationAuthTypeEnum)documentStoreLocation.AuthTypeID == LocationAuthTypeEnum.Anonymous) ? new SPListService() : new SPListService(new NetworkCredential(documentStoreLocation.AuthUser, documentStoreLocation.AuthPassword, documentStoreLocation.AuthDomain)))
                    service.RenameFolder(documentStoreLocation.ConnectionString, fileOldFolder, fileNewFolder);
            }

            // Runs after the rename, so a failed rename leaves every row on the old item ID. The
            // raw update touches all rows for the entity and old item, cancelled ones included,
            // and bypasses the context, so Document entities already loaded keep the old ItemID.
            Context.Database.ExecuteSqlCommand("UPDATE Doc.Documents SET ItemID=@p0, UpdatedByID=@p1, UpdatedDate=GETDATE() WHERE EntityID=@p2 AND ItemID=@p3", newItemID, updatedByID, entityID, oldItemID);
        }

        /// <summary>
        /// Soft delete: the row stays with IsCancelled set, and GetDocuments stops returning it;
        /// the stored file is not touched. Returns an error message, or null on success.
        /// </summary>
        public string Delete(long deletedByID, long documentID)
        {
            Document doc = GetDocument(documentID);
            if (doc == null)
                return "Document does not exist";

            doc.IsCancelled = true;
            doc.UpdatedByID = deletedByID;
            doc.UpdatedDate = DateTime.Now;

            Update(doc);
            Save();

            return null;
        }

        public IEnumerable<Document> GetDocuments(int entityID, long itemID)
        {
            // An itemID of -1 returns the documents of every item of the entity; cancelled
            // documents are left out in every case. The query runs when enumerated.
            return Context.Documents.Include("UserCreatedBy").Include("UserUpdatedBy").Include("DocumentMimeType")
                .Where(
                        q => q.EntityID == entityID &&
                         (itemID != -1 ? q.ItemID == itemID : true) &&
                            q.IsCancelled == false);
        }

        public KeyValuePair<long, string> CopyDocuments(long userID, string sourceDocumentIDs, int targetEntityID, long targetItemID)
        {

            KeyValuePair<long, string> kvp;
            try
            {
                // The procedure returns strings, and "1" means success; First throws when no row
                // comes back, which lands in the catch below.
                string retval = Context.Pr_DocumentCopyMany(sourceDocumentIDs, targetItemID, targetEntityID, userID).First();
                // The key is 1 both for success and for an error the procedure reports, so callers
                // tell them apart by the "Error: " prefix; key 0 means an exception was thrown.
                if (retval != "1")
                    kvp = new KeyValuePair<long, string>(1, "Error: " + retval);
                else
                    kvp = new KeyValuePair<long, string>(1, "Success");
            }
            catch (Exception ex)
            {
                // The inner exception's message is used when there is one.
                kvp = new KeyValuePair<long, string>(0, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }
            return kvp;
        }

        public Lannera.Afx.ComponentModel.FileObject GetDocumentObject(long documentID)
        {
            // Download needs the location and mime type, hence both includes; cancelled documents
            // are still returned here.
            Document doc = Context.Documents.Where(d => d.DocumentID == documentID).Include("DocumentStoreLocation").Include("DocumentMimeType").FirstOrDefault();
            return doc == null ? null : Download(doc);
        }

        public DocumentType GetDocumentType(long documentTypeID)
        {
            return Context.DocumentTypes.Where(d => d.DocumentTypeID == documentTypeID).FirstOrDefault();
        }

        public XElement GetDocumentTemplateData(int entityID, long itemID)
        {
            // Expects the procedure's first row to be an XML string; XElement.Parse throws when
            // there is no row or the text is not well-formed XML.
            return XElement.Parse(Context.Pr_DocumentTemplateDataGet(entityID, itemID).FirstOrDefault());
        }


        #region Internal
        private DocumentEntity GetDocumentEntity(long entityID)
        {
            return GetByID<DocumentEntity>(entityID);
        }

        private DocumentStoreLocation GetDocumentStoreLocation(long documentStoreLocationID)
        {
            return Context.DocumentStoreLocations.Where(l => l.DocumentStoreLocationID == documentStoreLocationID).FirstOrDefault();
        }

        private DocumentMimeType GetDocumentMimeType(string fileMimeType)
        {
            // Loads at most the requested type and the default type in one query.
            List<DocumentMimeType> lst = Context.DocumentMimeTypes.Where(m => m.MimeType == fileMimeType || m.MimeType == DefaultMimeType).ToList();

            DocumentMimeType mimetype = null;
            // An exact match wins and stops the loop; otherwise the last row seen, the default, is
            // kept. For "image/png" with no row of its own, the octet-stream row is returned; with
            // neither row present, null is returned.
            foreach (DocumentMimeType m in lst)
            {
                if (m.MimeType == fileMimeType)
                {
                    mimetype = m;
                    break;
                }
                mimetype = m;
            }
            return mimetype;
        }

        private void Upload(Document doc, string uploadedByUserName, byte[] content)
        {
            // Description holds the file name, so it is both the stored name and the source of the
            // extension, e.g. "plan.pdf" gives ".pdf".
            string fileName = doc.Description;
            string fileExtension = Path.GetExtension(fileName);
            string fileMimeType = doc.DocumentMimeType.MimeType;
            DocumentStoreLocation documentStoreLocation = doc.DocumentStoreLocation;

            try
            {
                // Store types other than these two write nothing and raise no error.
                switch ((DocumentStoreTypeEnum)documentStoreLocation.DocumentStoreTypeID)
                {
                    case DocumentStoreTypeEnum.SharePoint2010:

                        using (SPListService service = ((LocationAuthTypeEnum)documentStoreLocation.AuthTypeID == LocationAuthTypeEnum.Anonymous) ? new SPListService() : new SPListService(new NetworkCredential(documentStoreLocation.AuthUser, documentStoreLocation.AuthPassword, documentStoreLocation.AuthDomain)))
                        {
                            // The "Uploaded By" column is set only when a non-blank user name is
                            // given.
                            if (!string.IsNullOrWhiteSpace(uploadedByUserName))
                                service.Upload(documentStoreLocation.ConnectionString, GetFolderName(doc.EntityID, doc.ItemID), fileName, content,
                                    new Dictionary<string, string> { { "Uploaded By", uploadedByUserName} });
                            else
                                service.Upload(documentStoreLocation.ConnectionString, GetFolderName(doc.EntityID, doc.ItemID), fileName, content);
                        }
                        break;

                    case DocumentStoreTypeEnum.SQL:

                        // The location's own connection string is used, so file bytes can sit in a
                        // different database from the metadata.
                        using (SqlConnection conn = new SqlConnection(documentStoreLocation.ConnectionString))
                        {
                            conn.Open();
                            SqlCommand cmd = new SqlCommand("Doc.Pr_DocumentStoreCreate", conn);
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add(new SqlParameter("@DocumentID", doc.DocumentID));
                            cmd.Parameters.Add(new SqlParameter("@ContentBLOB", content));
                            cmd.Parameters.Add(new SqlParameter("@MimeType", fileMimeType));
                            // Size is the byte count of the content as sent.
                            cmd.Parameters.Add(new SqlParameter("@Size", content.Length));
                            cmd.Parameters.Add(new SqlParameter("@Name", fileName));
                            cmd.Parameters.Add(new SqlParameter("@Ext", fileExtension));
                            cmd.ExecuteNonQuery();
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                Delete(doc.CreatedByID, doc.DocumentID); //cancel document database entry rather than let orphan entries exist.
                throw ex;
            }
        }

        /// <summary>
        /// Starts with empty content and length 0, so a SQL store with no row or an unknown store
        /// type yields an empty file rather than null.
        /// </summary>
        private FileObject Download(Document doc)
        {
            FileObject file = new FileObject {ID=doc.DocumentID
                    , Name = doc.Description
                    , Extension = Path.GetExtension(doc.Description)
                    , MimeType = doc.DocumentMimeType.MimeType
                    , Content = new byte[0]
                    , Length = 0
            };

            DocumentStoreLocation documentStoreLocation = doc.DocumentStoreLocation;

            switch ((DocumentStoreTypeEnum)documentStoreLocation.DocumentStoreTypeID)
            {
                case DocumentStoreTypeEnum.SharePoint2010:
                    using (SPListService service = ((LocationAuthTypeEnum)documentStoreLocation.AuthTypeID == LocationAuthTypeEnum.Anonymous) ? new SPListService() : new SPListService(new NetworkCredential(documentStoreLocation.AuthUser, documentStoreLocation.AuthPassword, documentStoreLocation.AuthDomain)))
                    {
                        string connectionString = documentStoreLocation.ConnectionString;
                        string fileFolder = GetFolderName(doc.EntityID, doc.ItemID);
                        string fileName = file.Name;
                        
                        file.Content = service.Download(connectionString, fileFolder, fileName);
                        // Joins the list URL, folder and file name with slashes, e.g. list URL +
                        // "/" + prefix + "0000042" + "/plan.pdf".
                        file.Uri = connectionString + "/" + fileFolder + "/" + fileName;
                    }
                    break;

                case DocumentStoreTypeEnum.SQL:
                    using (SqlConnection conn = new SqlConnection(documentStoreLocation.ConnectionString))
                    {
                        conn.Open();
                        SqlCommand cmd = new SqlCommand("Doc.Pr_DocumentStoreGet", conn);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@DocumentID", doc.DocumentID));
                        // CloseConnection closes the connection when the reader is disposed; only
                        // the first row's ContentBLOB is read.
                        using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            if (reader.Read())
                            {
                                file.Content = ((byte[])reader["ContentBLOB"]);
                            }
                        }
                    }

                    break;
            }

            // Length is taken from whatever content ended up in the file.
            file.Length = file.Content.Length;
            return file;
        }

        /// <summary>
        /// Loads the entity on each call to get its folder prefix.
        /// </summary>
        private string GetFolderName(long entityID, long itemID)
        {
            DocumentEntity docEntity = GetDocumentEntity(entityID);

           return GetFolderName(docEntity, itemID);
        }

        /// <summary>
        /// Positive IDs are left-padded with zeros to seven digits, so item 42 gives prefix +
        /// "0000042". Longer IDs are not cut (12345678 stays as is), and 0 or negative IDs are not
        /// padded, so -1 gives prefix + "-1".
        /// </summary>
        private static string GetFolderName(DocumentEntity entity, long itemID)
        {
            string fileName = itemID.ToString();
            if (itemID > 0)
                fileName = fileName.PadLeft(ItemNumberWidth, '0');

            return entity.FolderPrefix + fileName;
        }

        /// <summary>
        /// Calls the database's setting function as a scalar query; FirstOrDefault gives null if no
        /// row comes back.
        /// </summary>
        public string GetSysSetting(string settingName)
        {
            return Context.Database.SqlQuery<string>(
                "SELECT System.Fn_GetSettingValue(@SettingName)", new SqlParameter("@SettingName", settingName)).FirstOrDefault();
        }


        public void UpdateDocumentTitle(long documentId, string documentTitle, long updatedById)
        {
            // Placeholders follow argument order: @p0 is documentId, @p1 the title and @p2 the
            // user, even though the SQL names them out of order.
            Context.Database.ExecuteSqlCommand(
                    "UPDATE Doc.Documents SET Title=@p1, UpdatedByID=@p2, UpdatedDate=GETDATE() WHERE DocumentID=@p0", documentId, documentTitle, updatedById);
        }

        public string GetUserNameByUserID(int userID)
        {
            // Returns an empty string rather than null when the user is unknown.
            DocumentsUser user = Context.DocumentsUsers.Where(a => a.UserID == userID).FirstOrDefault();
            return user == null ? "" : user.FullName;
        }
        #endregion
    }
}
