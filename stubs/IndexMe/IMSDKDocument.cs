// Stands in for the indexing service client SDK's document model (namespace IMSDKDocument): the
// documents are the XML files of a result batch (see Invoice.cs for the format). A document whose root
// element is <Invoice> is an invoice.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using IMSDKDocument.Invoice;

namespace IMSDKDocument
{
    public class IMDocument
    {
        public enum DocumentType { Unknown, Invoice }

        public string Path { get; }
        public DocumentType Type { get; }

        internal IMDocument(string path, DocumentType type)
        {
            Path = path;
            Type = type;
        }

        public static IMDocument FromFile(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                reader.MoveToContent();
                return reader.LocalName == "Invoice" ? new IMInvoice(path) : new IMDocument(path, DocumentType.Unknown);
            }
        }
    }

    public class IMDocuments : List<IMDocument>
    {
        private readonly string folder;

        public IMDocuments(string folder)
        {
            this.folder = folder;
        }

        // Loads every XML document of the folder, by file name.
        public void Load()
        {
            Clear();
            AddRange(Directory.GetFiles(folder, "*.xml").OrderBy(file => file, System.StringComparer.OrdinalIgnoreCase).Select(IMDocument.FromFile));
        }
    }

    // One information node of a document: an element of the document's root, named by Name.
    public class IMInformation
    {
        public enum InfoType { ONLY_XML }

        internal string Name { get; }
        public string Value { get; set; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        internal IMInformation(string name, string value)
        {
            Name = name;
            Value = value;
        }

        // Every information node lives only in the XML here, so type names nothing more.
        public static IMInformation Instanciate(string name, InfoType type)
        {
            return new IMInformation(name, null);
        }
    }
}
