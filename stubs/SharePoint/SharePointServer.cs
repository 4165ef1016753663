// Stand-in for a SharePoint server, which is a host program that is not here. It answers, on a
// localhost port that its caller chooses, the SOAP calls that SPListService makes (Lists
// UpdateListItems and GetListItems, Copy CopyIntoItems and GetItem) over an in-memory document
// library, and serves a stored file's bytes to a plain GET of its address. Every reply is
// computed from what was sent to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SharePoint.StandIn
{
    public class SharePointServer : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Sp = "http://schemas.microsoft.com/sharepoint/soap/";
        private static readonly XNamespace Rs = "urn:schemas-microsoft-com:rowset";
        private static readonly XNamespace Z = "#RowsetSchema";

        private class StoredFile
        {
            public byte[] Content;
            public List<XElement> Fields;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly object _lock = new object();
        // Server-relative paths of folders (to their item IDs) and of files.
        private readonly Dictionary<string, int> _folders = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, StoredFile> _files = new Dictionary<string, StoredFile>(StringComparer.OrdinalIgnoreCase);
        private int _nextID = 1;

        public SharePointServer(int port)
        {
            BaseUrl = "http://localhost:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string BaseUrl { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { lock (_lock) Answer(context); }
                catch (Exception ex) { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            if (context.Request.HttpMethod == "GET")
            {
                StoredFile file;
                if (_files.TryGetValue(path, out file))
                    Reply(context, 200, "application/octet-stream", file.Content);
                else
                    Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                return;
            }

            XDocument request;
            using (var reader = new StreamReader(context.Request.InputStream))
                request = XDocument.Parse(reader.ReadToEnd());
            XElement call = request.Root.Element(Soap + "Body").Elements().First();
            string site = path.Substring(0, path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase));

            XElement response;
            switch (call.Name.LocalName)
            {
                case "UpdateListItems": response = UpdateListItems(site, call); break;
                case "GetListItems": response = GetListItems(site, call); break;
                case "CopyIntoItems": response = CopyIntoItems(call); break;
                case "GetItem": response = GetItem(call); break;
                default: throw new NotSupportedException(call.Name.LocalName);
            }
            var envelope = new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", response)));
            Reply(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting)));
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Value(XElement call, string name)
        {
            XElement element = call.Element(Sp + name);
            return element == null ? null : element.Value;
        }

        private static string Parent(string path)
        {
            return path.Substring(0, Math.Max(path.LastIndexOf('/'), 0));
        }

        private bool FolderExists(string listPath, string path)
        {
            return string.Equals(path, listPath, StringComparison.OrdinalIgnoreCase) || _folders.ContainsKey(path);
        }

        private XElement Row(string path, int id)
        {
            return new XElement(Z + "row",
                new XAttribute("ows_ID", id),
                new XAttribute("ows_FileRef", id + ";#" + path.TrimStart('/')),
                new XAttribute("ows_FSObjType", id + ";#1"),
                new XAttribute("ows_owshiddenversion", 1));
        }

        // Runs each Method of the Batch: New makes a folder under an existing parent, Update
        // renames the folder with that ID (and FileRef) and moves everything below it.
        private XElement UpdateListItems(string site, XElement call)
        {
            string listPath = site + "/" + Value(call, "listName");
            var results = new XElement(Sp + "Results");
            foreach (XElement method in call.Element(Sp + "updates").Descendants().Where(e => e.Name.LocalName == "Method"))
            {
                Dictionary<string, string> fields = method.Elements().Where(e => e.Name.LocalName == "Field")
                    .ToDictionary(f => (string)f.Attribute("Name"), f => f.Value);
                string cmd = (string)method.Attribute("Cmd");
                var result = new XElement(Sp + "Result", new XAttribute("ID", (string)method.Attribute("ID") + "," + cmd));
                string error = null;
                string path = null;
                // Only New and Update are carried out in this stub; a Delete, which SharePoint's
                // UpdateListItems accepts, comes back as an unsupported-command error instead.
                if (cmd == "New")
                {
                    path = listPath + "/" + fields["BaseName"];
                    if (FolderExists(listPath, path) || _files.ContainsKey(path))
                        error = "0x8107090d|A file or folder with the name " + path + " already exists.";
                    else if (!FolderExists(listPath, Parent(path)))
                        error = "0x80070003|The folder " + Parent(path) + " does not exist.";
                    else
                        _folders[path] = _nextID++;
                }
                else if (cmd == "Update")
                {
                    string oldPath = fields["FileRef"];
                    int id;
                    if (!_folders.TryGetValue(oldPath, out id) || id.ToString() != fields["ID"])
                        error = "0x81020016|Item does not exist. It may have been deleted by another user.";
                    else
                    {
                        path = Parent(oldPath) + "/" + fields["BaseName"];
                        if (FolderExists(listPath, path) || _files.ContainsKey(path))
                            error = "0x8107090d|A file or folder with the name " + path + " already exists.";
                        else
                        {
                            Move(_folders, oldPath, path);
                            Move(_files, oldPath, path);
                        }
                    }
                }
                else
                    error = "0x80004005|Unsupported command " + cmd + ".";

                if (error != null)
                    result.Add(new XElement(Sp + "ErrorCode", error.Split('|')[0]), new XElement(Sp + "ErrorText", error.Split('|')[1]));
                else
                    result.Add(new XElement(Sp + "ErrorCode", "0x00000000"), Row(path, _folders[path]));
                results.Add(result);
            }
            return new XElement(Sp + "UpdateListItemsResponse", new XElement(Sp + "UpdateListItemsResult", results));
        }

        private static void Move<T>(Dictionary<string, T> items, string oldPath, string newPath)
        {
            foreach (string key in items.Keys.Where(k => k.Equals(oldPath, StringComparison.OrdinalIgnoreCase) ||
                                                         k.StartsWith(oldPath + "/", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                T item = items[key];
                items.Remove(key);
                items[newPath + key.Substring(oldPath.Length)] = item;
            }
        }

        // Gives the list's folders, narrowed by a query's Eq on FileRef where one is sent.
        private XElement GetListItems(string site, XElement call)
        {
            string listPath = site + "/" + Value(call, "listName") + "/";
            // Only an Eq in the query is honoured, and it is matched against each folder's full
            // path whatever field it names; other CAML conditions are ignored here, while
            // SharePoint applies the whole query. Rows come from folders alone, whereas a real
            // document library also returns its files as list items.
            XElement eq = call.Descendants().FirstOrDefault(e => e.Name.LocalName == "Eq");
            string fileRef = eq == null ? null : eq.Elements().First(e => e.Name.LocalName == "Value").Value;
            List<XElement> rows = _folders
                .Where(f => f.Key.StartsWith(listPath, StringComparison.OrdinalIgnoreCase) &&
                            (fileRef == null || f.Key.Equals(fileRef, StringComparison.OrdinalIgnoreCase)))
                .Select(f => Row(f.Key, f.Value)).ToList();
            return new XElement(Sp + "GetListItemsResponse", new XElement(Sp + "GetListItemsResult",
                new XElement("listitems", new XAttribute(XNamespace.Xmlns + "rs", Rs), new XAttribute(XNamespace.Xmlns + "z", Z),
                    new XElement(Rs + "data", new XAttribute("ItemCount", rows.Count), rows))));
        }

        // Stores the bytes and fields under each destination whose folder exists.
        private XElement CopyIntoItems(XElement call)
        {
            byte[] content = Convert.FromBase64String(Value(call, "Stream") ?? "");
            List<XElement> fields = call.Element(Sp + "Fields") == null ? new List<XElement>() : call.Element(Sp + "Fields").Elements().ToList();
            var results = new XElement(Sp + "Results");
            foreach (XElement destination in call.Element(Sp + "DestinationUrls").Elements())
            {
                string path = Uri.UnescapeDataString(new Uri(destination.Value).AbsolutePath);
                var result = new XElement(Sp + "CopyResult", new XAttribute("DestinationUrl", destination.Value));
                if (!_folders.ContainsKey(Parent(path)))
                    result.Add(new XAttribute("ErrorCode", "DestinationInvalid"), new XAttribute("ErrorMessage", "The folder " + Parent(path) + " does not exist."));
                else
                {
                    _files[path] = new StoredFile { Content = content, Fields = fields };
                    result.Add(new XAttribute("ErrorCode", "Success"));
                }
                results.Add(result);
            }
            return new XElement(Sp + "CopyIntoItemsResponse", new XElement(Sp + "CopyIntoItemsResult", 0), results);
        }

        // Returns a stored file's fields and bytes; an unknown address gives result 1 and neither.
        private XElement GetItem(XElement call)
        {
            StoredFile file;
            if (!_files.TryGetValue(Uri.UnescapeDataString(new Uri(Value(call, "Url")).AbsolutePath), out file))
                return new XElement(Sp + "GetItemResponse", new XElement(Sp + "GetItemResult", 1));
            return new XElement(Sp + "GetItemResponse", new XElement(Sp + "GetItemResult", 0),
                new XElement(Sp + "Fields", file.Fields.Select(f => new XElement(Sp + "FieldInformation", f.Attributes()))),
                new XElement(Sp + "Stream", Convert.ToBase64String(file.Content)));
        }
    }
}
