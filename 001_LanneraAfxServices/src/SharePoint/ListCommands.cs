/*
 * Builds batch XML in the SharePoint Lists web service format to create folder paths or rename a
 * folder. It parses the Result elements returned by such a batch into SPResult objects. It also
 * derives the list, site and service URLs from a full list URL. The batch builders and the result
 * parser share only the XML format, not state.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace Lannera.Afx.Services.SharePoint
{
    public static class SPBatchCommands
    {
        /// <summary>
        /// Splits on '/' without removing empty segments, so a leading or doubled slash produces a
        /// method whose BaseName is empty or ends in a slash.
        /// </summary>
        public static XElement NewFolder(string folderPath)
        {
            return NewFolder(folderPath.Split('/'));
        }

        public static XElement NewFolder(string[] folders)
        {
            XElement Batch = new XElement("Batch",
                new XAttribute("OnError", "Continue"),
                new XAttribute("ListVersion", "0"));
            StringBuilder fullFolderName = new StringBuilder();

            // Emits one Method per level with the cumulative path, so parents come before
            // children: "A/B/C" gives IDs 1, 2, 3 with BaseNames "A", "A/B", "A/B/C".
            // OnError="Continue" lets later levels run when one fails.
            for (int i = 0; i < folders.Length; i++)
            {
                if (i > 0) { fullFolderName.Append('/'); }
                fullFolderName.Append(folders[i]);
                // ID "New" asks for a new item, and FSObjType 1 makes that item a folder rather
                // than a file.
                XElement Method = new XElement("Method",
                    new XAttribute("ID", (i + 1).ToString()),
                    new XAttribute("Cmd", "New"),
                    new XElement("Field", new XAttribute("Name", "ID"), "New"),
                    new XElement("Field", new XAttribute("Name", "FSObjType"), "1"),
                    new XElement("Field", new XAttribute("Name", "BaseName"), fullFolderName.ToString()));
                Batch.Add(Method);
            }
            return Batch;
        }

        /// <summary>
        /// Updates the existing item named by folderID and FileRef; BaseName carries only the new
        /// name, not a path.
        /// </summary>
        public static XElement RenameFolder(string folderUrl, string newName, string folderID)
        {
            XElement Batch = new XElement("Batch", new XAttribute("OnError", "Continue"), new XAttribute("ListVersion", "0"));
            XElement Method = new XElement("Method", new XAttribute("ID", "1"), new XAttribute("Cmd", "Update"),
                new XElement("Field", new XAttribute("Name", "ID"), folderID),
                new XElement("Field", new XAttribute("Name", "FSObjType"), "1"),
                new XElement("Field", new XAttribute("Name", "FileRef"), folderUrl),
                new XElement("Field", new XAttribute("Name", "BaseName"), newName));
            Batch.Add(Method);
            return Batch;
        }

        #region "Results"

        /// <summary>
        /// Every child node must be an XmlElement, because the typed range variable casts it and a
        /// text or comment node throws. The first child is read as the error code, and only the
        /// exact string "0x00000000" counts as success. ErrorText comes from the next sibling, and
        /// only on error. HiddenVersion is read from a "row" element in the "#RowsetSchema"
        /// namespace and is null without one. In the sample below, Result 2 gives HasError false
        /// and HiddenVersion "3".
        /// </summary>
        public static List<SPResult> GetResults(this XmlNode results)
        {
            var listResults = (from XmlElement result in results.ChildNodes
                               let errorCode = result.FirstChild
                               let hasError = errorCode.InnerText != "0x00000000"
                               let row = result["row", "#RowsetSchema"]
                               select new SPResult
                               {
                                   HasError = hasError,
                                   ID = result.GetAttribute("ID"),
                                   ErrorCode = errorCode.InnerText,
                                   ErrorText = (hasError && (errorCode.NextSibling != null)) ?
                                       errorCode.NextSibling.InnerText : null,
                                   HiddenVersion = (row != null) ?
                                       row.GetAttribute("ows_owshiddenversion") : null,
                                   IsVersionConflict = (errorCode.InnerText == "0x81020015")
                               }).ToList();

            return listResults;
        }

        #endregion
    }

    public class SPListInfo
    {
        /// <summary>
        /// A list URL ending in /sites/a/Docs/ gives ListName "Docs" and SiteUrl ending in
        /// /sites/a, to which the service paths are appended. RelativeListUrl is "/sites/a/Docs".
        /// The URL must be absolute for Uri, and one with no slash makes Substring throw.
        /// </summary>
        public SPListInfo(string listUrl)
        {
            ListUrl = listUrl.TrimEnd('/');
            int iListName = ListUrl.LastIndexOf('/');
            ListName = ListUrl.Substring(iListName + 1);
            SiteUrl = ListUrl.Substring(0, iListName);
            ServiceUrl = SiteUrl + "/_vti_bin/lists.asmx";
            CopyServiceUrl = SiteUrl + "/_vti_bin/copy.asmx";
            RelativeListUrl = new Uri(ListUrl).AbsolutePath;
        }

        public string ServiceUrl { get; private set; }
        public string CopyServiceUrl { get; private set; }
        public string SiteUrl { get; private set; }
        public string ListName { get; private set; }
        public string ListUrl { get; private set; }
        public string RelativeListUrl { get; private set; }
    }

    /// <summary>
    /// Carries one parsed batch result; the codes stay as the raw strings from the response.
    /// </summary>
    [Serializable()]
    public class SPResult
    {
        public string ID { get; set; }
        public bool HasError { get; set; }
        public bool IsVersionConflict { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string HiddenVersion { get; set; }
    }
}

/*
Results example

<Batch OnError="Continue">
  <Result ID="1">
    <ErrorCode>0x00000000</ErrorCode>
    <z:row xmlns:z="#RowsetSchema" ows_ID="10" ows_owshiddenversion="2" />
  </Result>
  <Result ID="2">
    <ErrorCode>0x00000000</ErrorCode>
    <z:row xmlns:z="#RowsetSchema" ows_ID="11" ows_owshiddenversion="3" />
  </Result>
  <Result ID="3">
    <ErrorCode>0x00000000</ErrorCode>
    <z:row xmlns:z="#RowsetSchema" ows_ID="12" ows_owshiddenversion="2" />
  </Result>
</Batch>

*/
