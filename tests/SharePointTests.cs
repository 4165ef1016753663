/*
 * Tests three pieces without a server: the CAML batch builders in SPBatchCommands, the GetResults
 * extension that reads a Results element, and how SPListInfo splits a list URL. The builders' XML
 * is inspected directly, and the Results XML is parsed from a literal.
 */
using System;
using System.Linq;
using System.Xml;
using Lannera.Afx.Services.SharePoint;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class SharePointTests
    {
        [Fact]
        public void NewFolderGivesOneCumulativeNewMethodPerLevel()
        {
            // A three-level path gives three New methods with IDs 1 to 3. Each BaseName is the
            // cumulative path, so a parent comes before its child: a/b/c gives a, then a/b, then
            // a/b/c.
            var methods = SPBatchCommands.NewFolder("a/b/c").Elements("Method").ToList();

            Assert.Equal(new[] { "1", "2", "3" }, methods.Select(m => (string)m.Attribute("ID")));
            Assert.All(methods, m => Assert.Equal("New", (string)m.Attribute("Cmd")));
            Assert.Equal(new[] { "a", "a/b", "a/b/c" },
                methods.Select(m => m.Elements("Field").Single(f => (string)f.Attribute("Name") == "BaseName").Value));
        }

        [Fact]
        public void RenameFolderUpdatesTheItemByIdAndPath()
        {
            // The rename is an Update keyed by item ID "7" and the current FileRef. BaseName holds
            // only the new name, not a path.
            var method = SPBatchCommands.RenameFolder("/Docs/INV0000042", "INV0000043", "7").Element("Method");
            var fields = method.Elements("Field").ToDictionary(f => (string)f.Attribute("Name"), f => f.Value);

            Assert.Equal("Update", (string)method.Attribute("Cmd"));
            Assert.Equal("7", fields["ID"]);
            Assert.Equal("/Docs/INV0000042", fields["FileRef"]);
            Assert.Equal("INV0000043", fields["BaseName"]);
        }

        [Fact]
        public void GetResultsReadsSuccessErrorAndVersionConflict()
        {
            // The literal holds three results: a success carrying a row with hidden version 2, a
            // plain error, and an error with code 0x81020015, which is expected to count as a
            // version conflict.
            var doc = new XmlDocument();
            doc.LoadXml("<Results>" +
                "<Result ID='1,New'><ErrorCode>0x00000000</ErrorCode><z:row xmlns:z='#RowsetSchema' ows_ID='10' ows_owshiddenversion='2' /></Result>" +
                "<Result ID='2,New'><ErrorCode>0x8107090d</ErrorCode><ErrorText>Already there</ErrorText></Result>" +
                "<Result ID='3,Update'><ErrorCode>0x81020015</ErrorCode><ErrorText>Conflict</ErrorText></Result>" +
                "</Results>");

            var results = doc.DocumentElement.GetResults();

            Assert.False(results[0].HasError);
            Assert.Equal("2", results[0].HiddenVersion);
            // ErrorText is null when the result has no ErrorText element.
            Assert.Null(results[0].ErrorText);
            Assert.True(results[1].HasError);
            Assert.Equal("Already there", results[1].ErrorText);
            Assert.False(results[1].IsVersionConflict);
            Assert.True(results[2].IsVersionConflict);
        }

        [Fact]
        public void ListInfoSplitsTheListUrl()
        {
            // The trailing slash is dropped. The last segment becomes the list name and everything
            // before it the site URL. Both asmx endpoints and the server-relative list path are
            // built from that site URL. A bare name without a scheme throws ArgumentException or a
            // subclass of it.
            var info = new SPListInfo("http://localhost:8080/sites/hr/Docs/");

            Assert.Equal("Docs", info.ListName);
            Assert.Equal("http://localhost:8080/sites/hr", info.SiteUrl);
            Assert.Equal("http://localhost:8080/sites/hr/_vti_bin/lists.asmx", info.ServiceUrl);
            Assert.Equal("http://localhost:8080/sites/hr/_vti_bin/copy.asmx", info.CopyServiceUrl);
            Assert.Equal("/sites/hr/Docs", info.RelativeListUrl);
            Assert.ThrowsAny<ArgumentException>(() => new SPListInfo("Docs"));
        }
    }
}
