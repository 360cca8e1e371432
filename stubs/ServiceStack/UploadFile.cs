// Stands in for ServiceStack's UploadFile: a stream sent as one file part of a multipart request.
using System.IO;

namespace ServiceStack
{
    public class UploadFile
    {
        public UploadFile(Stream stream) { Stream = stream; }
        public Stream Stream { get; set; }
        public string FileName { get; set; }
        public string FieldName { get; set; }
        public string ContentType { get; set; }
    }
}
