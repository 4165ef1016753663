/*
 * Runs SPListService against a SharePointServer on a free loopback port. xUnit creates one server
 * per test, because it builds a new class instance for each test and calls Dispose afterwards. The
 * tests check that uploads create the folder path, that downloads return the stored bytes, and
 * that metadata reads back through the Copy service proxy. They also check that renaming a folder
 * moves its files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lannera.Afx.Services.Integration;
using Lannera.Afx.Services.SharePoint;
using SharePoint.StandIn;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class SPListServiceTests : IDisposable
    {
        private readonly SharePointServer _server = new SharePointServer(FreePort());
        private string ListUrl { get { return _server.BaseUrl + "/sites/hr/Docs"; } }

        /// <summary>
        /// Binding to port 0 makes the OS assign a free port. The port is read from the local
        /// endpoint before the listener stops, so the number can then be handed to the server.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void UploadCreatesEachFolderLevelAndDownloadReturnsTheBytes()
        {
            byte[] content = Encoding.UTF8.GetBytes("hello");
            using (var service = new SPListService())
            {
                // The nested path INV/0000042 needs each folder level created. The second upload
                // goes into folders that already exist.
                service.Upload(ListUrl, "INV/0000042", "a.txt", content, new Dictionary<string, string> { { "Uploaded By", "jane" } });
                service.Upload(ListUrl, "INV/0000042", "b.txt", content);

                Assert.Equal(content, service.Download(ListUrl, "INV/0000042", "a.txt"));
            }
            // Fetches b.txt with a plain GET on list/folder/file, without going through
            // SPListService.
            using (var client = new IntegrationWebClient())
                Assert.Equal(content, client.DownloadData(ListUrl + "/INV/0000042/b.txt"));
            // After the uploads, the process-wide ServicePointManager.Expect100Continue is
            // expected to be false.
            Assert.False(ServicePointManager.Expect100Continue);
        }

        [Fact]
        public void UploadedByMetadataArrives()
        {
            // Uploads with explicit network credentials. The field is then checked through the
            // Copy service's GetItem, where a return value of 0 means success and Uploaded By is
            // the first field.
            using (var service = new SPListService(new NetworkCredential("jane", "secret", "HR")))
                service.Upload(ListUrl, "INV0000001", "a.txt", new byte[] { 1 }, new Dictionary<string, string> { { "Uploaded By", "jane" } });

            var copy = new Lannera.Afx.Services.SPCopy.Copy { Url = _server.BaseUrl + "/sites/hr/_vti_bin/copy.asmx" };
            Lannera.Afx.Services.SPCopy.FieldInformation[] fields;
            byte[] stream;
            Assert.Equal(0u, copy.GetItem(ListUrl + "/INV0000001/a.txt", out fields, out stream));
            Assert.Equal("Uploaded By", fields[0].DisplayName);
            Assert.Equal("jane", fields[0].Value);
        }

        [Fact]
        public void RenameFolderMovesItsFiles()
        {
            using (var service = new SPListService())
            {
                service.Upload(ListUrl, "INV0000042", "a.txt", new byte[] { 7 });
                service.RenameFolder(ListUrl, "INV0000042", "INV0000043");

                Assert.Equal(new byte[] { 7 }, service.Download(ListUrl, "INV0000043", "a.txt"));
                // After the rename, the old path no longer resolves: Download throws
                // FileNotFoundException, and renaming the old folder again throws
                // DirectoryNotFoundException.
                Assert.Throws<FileNotFoundException>(() => service.Download(ListUrl, "INV0000042", "a.txt"));
                Assert.Throws<DirectoryNotFoundException>(() => service.RenameFolder(ListUrl, "INV0000042", "INV0000044"));
            }
        }
    }
}
