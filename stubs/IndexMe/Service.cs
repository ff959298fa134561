// Stands in for the indexing service client SDK's data objects (IMWSConnector.Service): the ids
// name directories and files in the local store (see Connection.cs).
namespace IMWSConnector.Service
{
    public class Folder
    {
        public string id { get; internal set; }
    }

    public class Batch
    {
        public string id { get; internal set; }
    }

    public class Document
    {
        // "<batch id>/<file name>"
        public string id { get; internal set; }
        // The file name without its extension; Extention is the extension without the dot.
        public string Name { get; internal set; }
        public string Extention { get; internal set; }
    }
}
