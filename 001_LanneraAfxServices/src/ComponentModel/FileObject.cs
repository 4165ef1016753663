namespace Lannera.Afx.ComponentModel
{
    /// <summary>
    /// A downloaded file: its content with the name, extension, mime type and, where the store
    /// has one, its address.
    /// </summary>
    public class FileObject
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string MimeType { get; set; }
        public byte[] Content { get; set; }
        public long Length { get; set; }
        public string Uri { get; set; }
    }
}
