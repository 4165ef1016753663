using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Lannera.Afx.Services.SPCopy;
using Lannera.Afx.Services.SPLists;

namespace Lannera.Afx.Services.SharePoint
{
    /// <summary>
    /// Stores and reads files in a SharePoint document library through its Lists and Copy web
    /// services. Each call takes the library's URL; folders are paths below it.
    /// </summary>
    public class SPListService : IDisposable
    {
        private readonly Lists _lists = new Lists();
        private readonly Copy _copy = new Copy();

        public SPListService()
            : this(CredentialCache.DefaultCredentials)
        {
        }

        public SPListService(NetworkCredential credential)
            : this((ICredentials)credential)
        {
        }

        private SPListService(ICredentials credentials)
        {
            _lists.Credentials = credentials;
            _copy.Credentials = credentials;
        }

        public void Upload(string listUrl, string folder, string fileName, byte[] content)
        {
            Upload(listUrl, folder, fileName, content, null);
        }

        /// <summary>
        /// Creates each level of the folder (a level that exists already is left as it is), then
        /// copies the content in, with each metadata pair as a text field.
        /// </summary>
        public void Upload(string listUrl, string folder, string fileName, byte[] content, Dictionary<string, string> metadata)
        {
            SPListInfo list = new SPListInfo(listUrl);
            _lists.Url = list.ServiceUrl;
            _lists.UpdateListItems(list.ListName, ToXmlNode(SPBatchCommands.NewFolder(folder)));

            string fileUrl = list.ListUrl + "/" + folder + "/" + fileName;
            FieldInformation[] fields = (metadata ?? new Dictionary<string, string>())
                .Select(m => new FieldInformation { Type = FieldType.Text, DisplayName = m.Key, InternalName = m.Key, Value = m.Value })
                .ToArray();
            CopyResult[] results;
            _copy.Url = list.CopyServiceUrl;
            _copy.CopyIntoItems(fileUrl, new[] { fileUrl }, fields, content, out results);

            CopyResult failed = results.FirstOrDefault(r => r.ErrorCode != CopyErrorCode.Success);
            if (failed != null)
                throw new InvalidOperationException(failed.ErrorCode + ": " + failed.ErrorMessage);
        }

        /// <summary>
        /// Returns the file's content; a file that cannot be read throws FileNotFoundException.
        /// </summary>
        public byte[] Download(string listUrl, string folder, string fileName)
        {
            SPListInfo list = new SPListInfo(listUrl);
            string fileUrl = list.ListUrl + "/" + folder + "/" + fileName;
            FieldInformation[] fields;
            byte[] content;
            _copy.Url = list.CopyServiceUrl;
            uint result = _copy.GetItem(fileUrl, out fields, out content);
            if (result != 0 || content == null)
                throw new FileNotFoundException("The file could not be read from SharePoint.", fileUrl);
            return content;
        }

        /// <summary>
        /// Finds the folder's item by its path and sets its name; a folder that is not there, or
        /// a rename that fails, throws.
        /// </summary>
        public void RenameFolder(string listUrl, string oldFolder, string newFolder)
        {
            SPListInfo list = new SPListInfo(listUrl);
            string folderUrl = Uri.UnescapeDataString(list.RelativeListUrl) + "/" + oldFolder;
            XElement query = new XElement("Query", new XElement("Where", new XElement("Eq",
                new XElement("FieldRef", new XAttribute("Name", "FileRef")),
                new XElement("Value", new XAttribute("Type", "Text"), folderUrl))));
            XElement options = new XElement("QueryOptions", new XElement("ViewAttributes", new XAttribute("Scope", "RecursiveAll")));

            _lists.Url = list.ServiceUrl;
            XmlNode items = _lists.GetListItems(list.ListName, null, ToXmlNode(query), null, null, ToXmlNode(options), null);
            XmlElement row = items.SelectSingleNode("//*[local-name()='row']") as XmlElement;
            if (row == null)
                throw new DirectoryNotFoundException("Folder " + folderUrl + " was not found.");

            XmlNode response = _lists.UpdateListItems(list.ListName, ToXmlNode(SPBatchCommands.RenameFolder(folderUrl, newFolder, row.GetAttribute("ows_ID"))));
            SPResult failed = response.GetResults().FirstOrDefault(r => r.HasError);
            if (failed != null)
                throw new InvalidOperationException(failed.ErrorCode + ": " + failed.ErrorText);
        }

        public void Dispose()
        {
            _lists.Dispose();
            _copy.Dispose();
        }

        private static XmlNode ToXmlNode(XElement element)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(element.ToString());
            return document.DocumentElement;
        }
    }
}
