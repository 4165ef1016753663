/*
 * Tests document storage against a local SharePointServer and the shared database. The constructor
 * starts a server for each test and registers the entities, document types and store location that
 * the tests use. Uploads, moves, copies and deletes are checked both through the served files and
 * through the database rows. Word templates are built in memory to test filling and the refusal of
 * tracked revisions. The two Excel exporters are read back through OpenXml to check text, row
 * heights, column widths, styles and fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Lannera.Afx.Services.Audits;
using Lannera.Afx.Services.Documents;
using Lannera.Afx.Services.Integration;
using SharePoint.StandIn;
using Xunit;

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own server and store
    /// location, and Dispose stops that server.
    /// </summary>
    public class DocumentsTests : IDisposable
    {
        /// <summary>
        /// These match the two entity rows that the constructor inserts: 20 has no data table, and
        /// 21 is read through a user view.
        /// </summary>
        private const int Entity = 20, TemplateEntity = 21;
        private readonly SharePointServer _server = new SharePointServer(SPListServiceTests.FreePort());
        private readonly string _listUrl;
        private readonly long _locationID, _userID;
        private readonly string _userName;
        private readonly DocumentUtilities _documents = new DocumentUtilities();

        public DocumentsTests()
        {
            _listUrl = _server.BaseUrl + "/sites/docs/Shared Documents";
            _userID = Db.NewUser(out _userName, "Doc ");
            // Entity 21 names a data view and a key column, which the template test relies on to
            // find the values for its placeholders. ON CONFLICT keeps reruns from failing.
            Db.Scalar("INSERT INTO Doc.DocumentEntities (EntityID, EntityName, FolderPrefix, EntityDataTableName, EntityKey) VALUES " +
                      "(20, 'Invoice', 'INV', NULL, NULL), (21, 'User', 'USR', 'Security.Vw_Users', 'UserID') ON CONFLICT DO NOTHING");
            // Type 2 is marked as a document template; Template uses it for the Word uploads.
            Db.Scalar("INSERT INTO Doc.DocumentTypes (DocumentTypeID, Description, EntityID, IsDocumentTemplate) VALUES " +
                      "(1, 'Invoice', 20, false), (2, 'Letter', 21, true) ON CONFLICT DO NOTHING");
            // The new store location points at this test's list, so uploads go to this instance's
            // server.
            _locationID = (long)Db.Scalar("INSERT INTO Doc.DocumentStoreLocations (DocumentStoreTypeID, Title, ConnectionString, AuthTypeID) " +
                                          "VALUES (1, 'SharePoint', @p0, 1) RETURNING DocumentStoreLocationID", _listUrl);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private string Folder(long itemID)
        {
            // The folder is the entity prefix plus the item number padded to seven digits; for
            // example, item 1234 gives ".../INV0001234".
            return _listUrl + "/INV" + itemID.ToString().PadLeft(7, '0');
        }

        [Fact]
        public void UploadOverwriteDownloadAndDelete()
        {
            long itemID = Db.NewItem();

            var created = _documents.Upload(_userID, _userName, -1, Entity, itemID, 1, _locationID, @"C:\docs\a.txt", "text/plain", Bytes("one"));
            // A second upload under the same name in a different case is expected to reuse the
            // same document.
            var byName = _documents.Upload(_userID, _userName, -1, Entity, itemID, 1, _locationID, "A.txt", "text/plain", Bytes("two"));
            // Passing the document ID overwrites that document even with an empty user name.
            var byID = _documents.Upload(_userID, "", created.DocumentID, Entity, itemID, 1, _locationID, "a.txt", "text/plain", Bytes("three"));
            var unknownType = _documents.Upload(_userID, _userName, -1, Entity, itemID, 1, _locationID, "b.bin", "application/x-unknown", Bytes("b"));

            Assert.Equal("Invoice", created.Title);
            Assert.Equal(created.DocumentID, byName.DocumentID);
            Assert.Equal(created.DocumentID, byID.DocumentID);
            Assert.Equal("application/octet-stream", new DocumentsDatabase().GetDocument(unknownType.DocumentID).DocumentMimeType.MimeType);
            using (var client = new IntegrationWebClient())
                Assert.Equal(Bytes("three"), client.DownloadData(Folder(itemID) + "/a.txt"));
            Assert.Contains("Uploaded document A.txt", new AuditsDatabase().GetAudits(Entity, itemID, null, null, "asc").Select(a => a.Description));

            var file = new DocumentsDatabase().GetDocumentObject(created.DocumentID);
            Assert.Equal(Bytes("three"), file.Content);
            // The length is the five UTF-8 bytes of "three".
            Assert.Equal(5, file.Length);
            Assert.Equal(new[] { "a.txt", ".txt", "text/plain", Folder(itemID) + "/a.txt" }, new[] { file.Name, file.Extension, file.MimeType, file.Uri });
            Assert.Equal(2, _documents.Get(Entity, itemID).Count());
            // An item number of -1 lists the entity's documents across all items.
            Assert.Contains(_documents.Get(Entity, -1), d => d.DocumentID == created.DocumentID);
            Assert.Equal(_userID, _documents.Get(created.DocumentID).UserCreatedBy.UserID);

            // A successful delete returns null, and a missing ID returns an error text.
            Assert.Null(_documents.Delete(_userID, created.DocumentID));
            Assert.Equal(new[] { unknownType.DocumentID }, new DocumentUtilities().Get(Entity, itemID).Select(d => d.DocumentID));
            Assert.Equal("Document does not exist", _documents.Delete(_userID, -5));
            Assert.Null(new DocumentsDatabase().GetDocumentObject(-5));
        }

        [Fact]
        public void UploadMistakes()
        {
            long itemID = Db.NewItem();

            // A store location of -1 throws instead of returning.
            Assert.Throws<ArgumentOutOfRangeException>(() => _documents.Upload(_userID, _userName, -1, Entity, itemID, 1, -1, "a.txt", "text/plain", Bytes("x")));
            Assert.Null(_documents.Upload(_userID, _userName, 0, Entity, itemID, 1, _locationID, "a.txt", "text/plain", Bytes("x")));
            Assert.Empty(_documents.Get(Entity, itemID));
            Assert.Single(new AuditsDatabase().GetAudits(Entity, itemID, null, null, "asc"));
        }

        [Fact]
        public void UpdateItemIDRenamesTheFolderAndMovesTheRows()
        {
            long oldItemID = Db.NewItem(), newItemID = Db.NewItem();
            var doc = _documents.Upload(_userID, _userName, -1, Entity, oldItemID, 1, _locationID, "a.txt", "text/plain", Bytes("moved"));

            // Moves the rows to the new item and renames the folder, so the old URL no longer
            // serves the file.
            _documents.UpdateItemID(_userID, Entity, oldItemID, newItemID);

            Assert.Empty(new DocumentUtilities().Get(Entity, oldItemID));
            Assert.Equal(doc.DocumentID, new DocumentUtilities().Get(Entity, newItemID).Single().DocumentID);
            Assert.Equal(Bytes("moved"), new DocumentsDatabase().GetDocumentObject(doc.DocumentID).Content);
            using (var client = new IntegrationWebClient())
                Assert.Throws<System.Net.WebException>(() => client.DownloadData(Folder(oldItemID) + "/a.txt"));
        }

        [Fact]
        public void CopyDocumentsWithTheirStoredContent()
        {
            long itemID = Db.NewItem(), targetItemID = Db.NewItem();
            var doc = _documents.Upload(_userID, _userName, -1, Entity, itemID, 1, _locationID, "a.txt", "text/plain", Bytes("a"));
            Db.Scalar("INSERT INTO Doc.DocumentStores (DocumentID, ContentBLOB, Name) VALUES (@p0, @p1, 'a.txt')", doc.DocumentID, Bytes("stored"));

            // Document IDs are passed as comma-separated text; the entry "x" cannot be parsed and
            // gives an "Error: " message.
            var copied = _documents.Copy(_userID, doc.DocumentID.ToString(), Entity, targetItemID);
            var wrong = _documents.Copy(_userID, "x,1", Entity, targetItemID);

            Assert.Equal(new KeyValuePair<long, string>(1, "Success"), copied);
            var copy = new DocumentUtilities().Get(Entity, targetItemID).Single();
            Assert.Equal(Bytes("stored"), new DocumentsDatabase().GetDocumentStores(copy.DocumentID).Single().ContentBLOB);
            Assert.Equal(1, wrong.Key);
            Assert.StartsWith("Error: ", wrong.Value);
        }

        [Fact]
        public void TypesTitlesUsersAndSettings()
        {
            var doc = _documents.Upload(_userID, _userName, -1, Entity, Db.NewItem(), 1, _locationID, "a.txt", "text/plain", Bytes("a"));
            var database = new DocumentsDatabase();

            database.UpdateDocumentTitle(doc.DocumentID, "Paid", _userID);

            Assert.Equal("Paid", new DocumentsDatabase().GetDocument(doc.DocumentID).Title);
            Assert.True(database.GetDocumentType(2).IsDocumentTemplate);
            // The lookup returns KnownAs, and an unknown user ID gives an empty string.
            Assert.Equal("Doc " + _userName, database.GetUserNameByUserID((int)_userID));
            Assert.Equal("", database.GetUserNameByUserID(-1));
            // Reads the seeded ExcelExportRowHeight setting, which the V3 export uses for rows
            // without a height. A missing setting gives null.
            Assert.Equal("15", database.GetSysSetting("ExcelExportRowHeight"));
            Assert.Null(database.GetSysSetting("NoSuchSetting"));
        }

        /// <summary>
        /// Builds a minimal .docx with one paragraph, and optionally a TrackRevisions setting. The
        /// inner using closes the package so the stream holds the complete file before ToArray.
        /// </summary>
        private static byte[] WordDocument(string text, bool trackRevisions)
        {
            using (var ms = new MemoryStream())
            {
                using (var word = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    var main = word.AddMainDocumentPart();
                    main.Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text(text)))));
                    main.AddNewPart<DocumentSettingsPart>().Settings = trackRevisions ? new W.Settings(new W.TrackRevisions()) : new W.Settings();
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Uploads the file as a type 2 document under the template entity and also stores its
        /// bytes in a DocumentStores row.
        /// </summary>
        private long Template(byte[] content)
        {
            long documentID = _documents.Upload(_userID, _userName, -1, TemplateEntity, Db.NewItem(), 2, _locationID, "letter.docx",
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document", content).DocumentID;
            Db.Scalar("INSERT INTO Doc.DocumentStores (DocumentID, ContentBLOB, Name, MimeType) VALUES (@p0, @p1, 'letter.docx', " +
                      "'application/vnd.openxmlformats-officedocument.wordprocessingml.document')", documentID, content);
            return documentID;
        }

        [Fact]
        public void CreateFillsAWordTemplate()
        {
            // The placeholders are upper case, and the angle brackets are literal text around the
            // email placeholder.
            long templateID = Template(WordDocument("Dear [[KNOWNAS]] <[[EMAIL]]>", false));

            // The item number passed is the user's ID, and the expected text shows that the
            // placeholders are filled from that user's row.
            var created = _documents.Create(_userID, _userName, templateID, Entity, _userID, 1, _locationID);

            var file = new DocumentsDatabase().GetDocumentObject(created.DocumentID);
            Assert.Equal("letter.docx", file.Name);
            using (var word = WordprocessingDocument.Open(new MemoryStream(file.Content), false))
                Assert.Equal("Dear Doc " + _userName + " <" + _userName + "@example.com>", word.MainDocumentPart.Document.Body.InnerText);
        }

        [Fact]
        public void CreateRefusesATemplateWithTrackedRevisions()
        {
            long templateID = Template(WordDocument("Dear [[KNOWNAS]]", true));

            // A template with revision tracking turned on is refused with an exception.
            var error = Assert.Throws<Exception>(() => _documents.Create(_userID, _userName, templateID, Entity, _userID, 1, _locationID));

            Assert.Contains("revision tracking", error.Message);
        }

        /// <summary>
        /// The export XML has a header of col cells and a body of row elements holding c cells.
        /// Optional rowHeight and colWidth attributes let the test compare given sizes with
        /// defaults.
        /// </summary>
        private static XmlDocument Table(bool withSizes)
        {
            var data = new XmlDocument();
            data.LoadXml(withSizes
                ? "<table><header rowHeight='30'><col colWidth='12'>Name</col><col>Age</col></header><body><row rowHeight='18'><c>Ann</c><c>30</c></row><row><c>Bob</c><c>40</c></row></body></table>"
                : "<table><header><col>Name</col><col>Age</col></header><body><row><c>Ann</c><c>30</c></row><row><c>Bob</c><c>40</c></row></body></table>");
            return data;
        }

        /// <summary>
        /// Opens a copy of the stream read-only and passes a helper that turns a cell reference
        /// into its text. The helper treats the cell's value as an index into the shared strings,
        /// so a value of "0" in A1 gives "Name".
        /// </summary>
        private static void Read(MemoryStream ms, Action<WorkbookPart, Worksheet, Func<string, string>> check)
        {
            using (var excel = SpreadsheetDocument.Open(new MemoryStream(ms.ToArray()), false))
            {
                var workbook = excel.WorkbookPart;
                var strings = workbook.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().Select(s => s.InnerText).ToList();
                var sheet = workbook.WorksheetParts.Single().Worksheet;
                check(workbook, sheet, reference => strings[int.Parse(sheet.Descendants<Cell>().Single(c => c.CellReference == reference).CellValue.Text)]);
            }
        }

        [Fact]
        public void GenerateXlsxFromXmlV3UsesAttributesThenSettings()
        {
            var ms = new MemoryStream();
            // The V3 exporter names the sheet "Export" and puts an AutoFilter over the header row.
            _documents.GenerateXlsxFromXmlV3(ms, Table(true));

            Read(ms, (workbook, sheet, text) =>
            {
                Assert.Equal("Export", workbook.Workbook.Descendants<Sheet>().Single().Name.Value);
                Assert.Equal(new[] { "Name", "Age", "Ann", "30", "Bob", "40" }, new[] { "A1", "B1", "A2", "B2", "A3", "B3" }.Select(text));
                var rows = sheet.Descendants<Row>().ToList();
                // Heights come from the row's attribute where one is given (30 for the header, 18
                // for Ann's row); Bob's row has none and takes 15 from the setting.
                Assert.Equal(new[] { 30.0, 18.0, 15.0 }, rows.Select(r => r.Height.Value));
                Assert.Equal(new uint[] { 1, 2, 3 }, rows.Select(r => r.Elements<Cell>().First().StyleIndex.Value));
                // Column A takes its width of 12 from the header attribute, and column B falls
                // back to 20.
                Assert.Equal(new[] { 12.0, 20.0 }, sheet.Descendants<Column>().OrderBy(c => c.Min.Value).Select(c => c.Width.Value));
                Assert.Equal("A1:B1", sheet.Descendants<AutoFilter>().Single().Reference.Value);
                Assert.Equal("FFDDEBF7", workbook.WorkbookStylesPart.Stylesheet.Fills.Elements<Fill>().ElementAt(4).PatternFill.ForegroundColor.Rgb.Value);
            });

            var defaults = new MemoryStream();
            // With no size attributes, every row gets 15 and every column 20.
            _documents.GenerateXlsxFromXmlV3(defaults, Table(false));
            Read(defaults, (workbook, sheet, text) =>
            {
                Assert.Equal(15.0, sheet.Descendants<Row>().First().Height.Value);
                Assert.Equal(new[] { 20.0, 20.0 }, sheet.Descendants<Column>().Select(c => c.Width.Value));
            });
        }

        [Fact]
        public void GenerateXlsxFromXml()
        {
            var ms = new MemoryStream();
            // The older exporter names the sheet "Exported Data" and writes no column widths.
            _documents.GenerateXlsxFromXml(ms, Table(false));

            Read(ms, (workbook, sheet, text) =>
            {
                Assert.Equal("Exported Data", workbook.Workbook.Descendants<Sheet>().Single().Name.Value);
                Assert.Equal(new[] { "Name", "Age", "Ann", "40" }, new[] { "A1", "B1", "A2", "B3" }.Select(text));
                Assert.Equal(new uint[] { 1, 2, 3 }, sheet.Descendants<Row>().Select(r => r.Elements<Cell>().First().StyleIndex.Value));
                Assert.Empty(sheet.Descendants<Column>());
                // The fill at index 2 is expected to use the ExcelExportHeaderBG setting, read
                // straight from the database.
                Assert.Equal(Db.Scalar("SELECT Value FROM System.Settings WHERE Name = 'ExcelExportHeaderBG'"),
                    workbook.WorkbookStylesPart.Stylesheet.Fills.Elements<Fill>().ElementAt(2).PatternFill.ForegroundColor.Rgb.Value);
            });
        }
    }
}
