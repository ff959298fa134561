// Stands in for the indexing service client SDK's data access objects (IMWSConnector.DAL): folders,
// batches and documents are directories and files in the local store (see Connection.cs).
// Recognising invoices is not rebuilt: closing a batch for processing gives a result batch with each
// document and, beside it, an invoice XML named after the document's file name ("a.pdf.xml") that names
// the document and holds no values.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IMWSConnector.Service;

namespace IMWSConnector.DAL
{
    public class FolderDAO
    {
        private readonly Connection connection;

        public FolderDAO(Connection connection)
        {
            this.connection = connection;
        }

        public Folder GetByVAT(string vat)
        {
            string dir = Directory.GetDirectories(connection.Store).FirstOrDefault(folder => Connection.ReadSettings(folder).TryGetValue("VAT", out string value) && value == vat);
            return dir == null ? null : new Folder { id = Path.GetFileName(dir) };
        }

        public void Create(string name, string vat)
        {
            string dir = Path.Combine(connection.Store, name);
            Directory.CreateDirectory(dir);
            Connection.WriteSetting(dir, "VAT", vat);
        }
    }

    public class BatchDAO
    {
        public enum Action { ACTION_INVOICE, ACTION_IRS_PLUS }

        private readonly Connection connection;

        // Whether the last call found no batch or folder to work on.
        public bool IsError { get; private set; }

        public BatchDAO(Connection connection)
        {
            this.connection = connection;
        }

        private string Find(string id)
        {
            string dir = connection.BatchPath(id);
            IsError = dir == null;
            return dir;
        }

        public Batch Get(string id)
        {
            return Find(id) == null ? null : new Batch { id = id };
        }

        // The result batch once the batch was closed for processing, else null.
        public Batch GetResult(string id)
        {
            string dir = Find(id);
            if (dir == null || !Connection.ReadSettings(dir).TryGetValue("Result", out string result))
            {
                return null;
            }
            return new Batch { id = result };
        }

        public string Create(string name, string folderId, string description)
        {
            string folder = Path.Combine(connection.Store, folderId);
            IsError = !Directory.Exists(folder);
            if (IsError)
            {
                return "";
            }
            string id = Guid.NewGuid().ToString("N");
            string dir = Path.Combine(folder, id);
            Directory.CreateDirectory(dir);
            Connection.WriteSetting(dir, "Name", name);
            Connection.WriteSetting(dir, "Description", description);
            return id;
        }

        private bool Set(string id, string key, string value)
        {
            string dir = Find(id);
            if (dir != null)
            {
                Connection.WriteSetting(dir, key, value);
            }
            return dir != null;
        }

        public bool SetCustomType(string id, string type)
        {
            return Set(id, "CustomType", type);
        }

        public bool SetOption(string id, string option, string value)
        {
            return Set(id, "Option." + option, value);
        }

        public bool SetAction(string id, Action action)
        {
            return Set(id, "Action", action.ToString());
        }

        // Closing with process true queues the batch; here it is processed at once into a result batch.
        public bool Close(string id, bool process)
        {
            string dir = Find(id);
            if (dir == null)
            {
                return false;
            }
            Connection.WriteSetting(dir, "Closed", "TRUE");
            if (process)
            {
                string result = Guid.NewGuid().ToString("N");
                string resultDir = Path.Combine(Path.GetDirectoryName(dir), result);
                Directory.CreateDirectory(resultDir);
                string[] names = Directory.GetFiles(dir).Select(Path.GetFileName).ToArray();
                foreach (string name in names)
                {
                    File.Copy(Path.Combine(dir, name), Path.Combine(resultDir, name));
                }
                // Each document's result is named after its whole file name ("doc.pdf" gives "doc.pdf.xml"),
                // so documents that share a base name keep their own result; a name already taken gets
                // one more ".xml".
                foreach (string name in names)
                {
                    string resultName = name + ".xml";
                    while (File.Exists(Path.Combine(resultDir, resultName)))
                    {
                        resultName += ".xml";
                    }
                    new XDocument(new XElement("Invoice", new XAttribute("Document", name))).Save(Path.Combine(resultDir, resultName));
                }
                Connection.WriteSetting(dir, "Result", result);
            }
            return true;
        }

        public bool DeleteAll(string id)
        {
            string dir = Find(id);
            if (dir == null)
            {
                return false;
            }
            Directory.Delete(dir, true);
            File.Delete(dir + ".txt");
            return true;
        }
    }

    public class DocumentDAO
    {
        private readonly Connection connection;

        public DocumentDAO(Connection connection)
        {
            this.connection = connection;
        }

        // progress, when given, is told the percentage done.
        public bool Upload(string batchId, string file, Action<int> progress)
        {
            string dir = connection.BatchPath(batchId);
            if (dir == null || !File.Exists(file))
            {
                return false;
            }
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            progress?.Invoke(100);
            return true;
        }

        // withErrors: no document fails here. typeFilter "" takes every document, else the extension
        // it names (without regard to case). Documents always come by name ascending ("Name ASC").
        private string[] Files(string batchId, string typeFilter)
        {
            string dir = connection.BatchPath(batchId);
            if (dir == null)
            {
                return new string[0];
            }
            return Directory.GetFiles(dir)
                .Where(file => typeFilter == "" || string.Equals(Path.GetExtension(file).TrimStart('.'), typeFilter, StringComparison.OrdinalIgnoreCase))
                .OrderBy(file => Path.GetFileName(file), StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public int GetCount(string batchId, bool withErrors, string typeFilter)
        {
            return Files(batchId, typeFilter).Length;
        }

        public Document[] GetRange(string batchId, bool withErrors, string typeFilter, int offset, int count, string order)
        {
            return Files(batchId, typeFilter).Skip(offset).Take(count).Select(file => new Document
            {
                id = batchId + "/" + Path.GetFileName(file),
                Name = Path.GetFileNameWithoutExtension(file),
                Extention = Path.GetExtension(file).TrimStart('.')
            }).ToArray();
        }

        // The stored file of a document id "<batch id>/<file name>", or null when there is none.
        private string FileOf(string id)
        {
            string[] parts = id.Split(new[] { '/' }, 2);
            string dir = connection.BatchPath(parts[0]);
            return dir != null && parts.Length == 2 && File.Exists(Path.Combine(dir, parts[1])) ? Path.Combine(dir, parts[1]) : null;
        }

        public bool Download(Document doc, string folder, Action<int> progress)
        {
            string file = FileOf(doc.id);
            if (file == null)
            {
                return false;
            }
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            progress?.Invoke(100);
            return true;
        }

        public bool Delete(string id)
        {
            string file = FileOf(id);
            if (file != null)
            {
                File.Delete(file);
            }
            return file != null;
        }
    }
}
