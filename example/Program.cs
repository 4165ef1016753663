// A short example of the two libraries, run as a web request would run them: a user signs in, then
// a few jobs of the Services and Admin parts work against the project's PostgreSQL database and the
// SharePoint stand-in, and what comes back is printed.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using Lannera.Afx.Admin.Audit;
using Lannera.Afx.Services.Audits;
using Lannera.Afx.Services.Comments;
using Lannera.Afx.Services.Documents;
using SharePoint.StandIn;

namespace Lannera.Afx.Example
{
    public static class Program
    {
        /// <summary>
        /// The entity ID of every row the example creates, and the filter of the final audit
        /// search, so all calls work on the same entity.
        /// </summary>
        private const int InvoiceEntity = 20;

        public static void Main()
        {
            // Makes the first request object here, with nobody signed in, so the runtime's
            // configuration swap that SignIn undoes happens before the rest of Main runs.
            SignIn(null);
            // Binding to port 0 lets the operating system pick a free loopback port; the listener
            // is stopped at once so the SharePoint server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The using block disposes the server when Main finishes.
            using (var sharePoint = new SharePointServer(port))
            {
                // The rows the example uses: a user, an invoice entity and type, and a store location on the stand-in.
                var sql = new DocumentsDatabase().Context.Database;
                // Appending the clock ticks gives each run a user name that no earlier run used.
                string userName = "example" + DateTime.Now.Ticks;
                // RETURNING UserID yields the new key. @p0 is used twice, so Email is the name
                // joined to '@example.com' with PostgreSQL's || operator.
                long userID = sql.SqlQuery<long>("INSERT INTO Security.Users (KnownAs, FullName, NTAccount, Email) VALUES ('Example User', 'Example User', @p0, @p0 || '@example.com') RETURNING UserID", userName).Single();
                // ON CONFLICT DO NOTHING keeps the entity row from an earlier run instead of
                // failing, and the same holds for the document type below.
                sql.ExecuteSqlCommand("INSERT INTO Doc.DocumentEntities (EntityID, EntityName, FolderPrefix) VALUES (@p0, 'Invoice', 'INV') ON CONFLICT DO NOTHING", InvoiceEntity);
                sql.ExecuteSqlCommand("INSERT INTO Doc.DocumentTypes (DocumentTypeID, Description, EntityID) VALUES (1, 'Invoice', @p0) ON CONFLICT DO NOTHING", InvoiceEntity);
                // Each run adds a new location whose ConnectionString is the library URL under the
                // server's BaseUrl; its key is passed to Upload.
                long locationID = sql.SqlQuery<long>("INSERT INTO Doc.DocumentStoreLocations (DocumentStoreTypeID, Title, ConnectionString, AuthTypeID) VALUES (1, 'SharePoint', @p0, 1) RETURNING DocumentStoreLocationID",
                    sharePoint.BaseUrl + "/sites/example/Documents").Single();
                // The new user's key serves only as an item number unique to this run, so the
                // reads below do not pick up rows from earlier runs.
                long itemID = userID;
                // The setup is done with nobody signed in, and every call from here on runs under
                // the new name.
                SignIn(userName);
                Console.WriteLine("Signed in as " + userName + " (user " + userID + ")");

                var comments = new CommentsDatabase();
                Console.WriteLine("Comments.Create: " + comments.Create(InvoiceEntity, itemID, "Invoice received").Key);
                Console.WriteLine("Comments.Create: " + comments.Create(InvoiceEntity, itemID, "Invoice approved").Key);
                // A separate instance reads through a new context, so the comments listed are the
                // stored ones, not entities the first instance still tracks.
                foreach (var comment in new CommentsDatabase().GetComments(InvoiceEntity, itemID))
                    Console.WriteLine("Comments.GetComments: " + comment.Comments + " by " + comment.UserCreatedBy.KnownAs);

                var audits = new AuditsDatabase();
                audits.WriteEntry(userID, "Application", "Viewed", "Opened the invoice", false, false, InvoiceEntity, itemID);
                foreach (var audit in audits.GetAudits(InvoiceEntity, itemID, null, null, "asc"))
                    Console.WriteLine("Audits.GetAudits: " + audit.Action + " - " + audit.Description + " by " + audit.AuditUser);

                var documents = new DocumentUtilities();
                var document = documents.Upload(userID, userName, -1, InvoiceEntity, itemID, 1, locationID, "invoice.txt", "text/plain", Encoding.UTF8.GetBytes("Invoice 42: 100.00"));
                Console.WriteLine("Documents.Upload: document " + document.DocumentID + " (" + document.Title + ")");
                // A fresh database object reads the uploaded document back, and its content is
                // decoded with the same UTF-8 encoding used to upload it.
                var file = new DocumentsDatabase().GetDocumentObject(document.DocumentID);
                Console.WriteLine("Documents.GetDocumentObject: " + file.Uri + " = \"" + Encoding.UTF8.GetString(file.Content) + "\"");

                var table = new XmlDocument();
                table.LoadXml("<table><header><col colWidth='15'>Invoice</col><col>Amount</col></header><body><row><c>42</c><c>100.00</c></row></body></table>");
                using (var ms = new MemoryStream())
                {
                    documents.GenerateXlsxFromXmlV3(ms, table);
                    File.WriteAllBytes("example-export.xlsx", ms.ToArray());
                    // The bytes are copied into a new read-only stream. Single throws unless the
                    // workbook has exactly one sheet, so printing its name also checks the output.
                    using (var excel = SpreadsheetDocument.Open(new MemoryStream(ms.ToArray()), false))
                        Console.WriteLine("Documents.GenerateXlsxFromXmlV3: example-export.xlsx, " + ms.ToArray().Length + " bytes, sheet \"" +
                                          excel.WorkbookPart.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Single().Name + "\"");
                }

                // The date range runs from midnight today to midnight tomorrow, which takes in the
                // audit entry written above.
                var found = new AfxAdminAuditDatabase().SearchAuditHistory(-1, -1, InvoiceEntity, itemID, null, null, userID, DateTime.Today, DateTime.Today.AddDays(1));
                foreach (Pr_AuditHistorySearch_Result row in found)
                    Console.WriteLine("Admin SearchAuditHistory: " + row.Source + "/" + row.Action + " - " + row.Description);
            }
        }

        /// <summary>Sets HttpContext.Current as the web app would; a null name means nobody is signed in.</summary>
        private static void SignIn(string userName)
        {
            // Under Mono, the first request object starts System.Web's runtime, which puts in a
            // configuration system that reads only a hosted web app's web.config: the program's own
            // configuration is put back in place.
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            // Reading a section first makes sure the configuration system is loaded, so the field
            // holds it when it is saved on the next line.
            ConfigurationManager.GetSection("connectionStrings");
            object configSystem = field == null ? null : field.GetValue(null);
            // Building this request replaces the configuration system, and the saved one is put
            // back right after.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            if (field != null)
                field.SetValue(null, configSystem);
            if (userName != null)
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
        }
    }
}
