/*
 * Drives IndexMe end to end against a service whose storage folder is set through the
 * INDEXME_STORE environment variable: connecting, creating folders and batches, adding documents,
 * closing a batch for processing, polling and downloading results, deleting, and reading or
 * writing invoice XML values. Each test instance gets a new temp folder holding the store and
 * every input and output file, and Dispose removes it recursively. ClosedBatch is the shared setup
 * that connects, fills a batch and closes it; tests that call it skip their own Connect.
 */
using System;
using System.IO;
using System.Linq;
using ValteNor;
using Xunit;

namespace ValteNor.Tests
{
    public class IndexMeTests : IDisposable
    {
        /// <summary>
        /// CreateDirectory returns a DirectoryInfo, and FullName gives its absolute path.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly IndexMe indexMe = new IndexMe();

        /// <summary>
        /// Environment variables are process-wide, so each new instance points the store at its own
        /// folder, replacing the previous test's.
        /// </summary>
        public IndexMeTests()
        {
            // The stand-in service keeps its folders, batches and documents in the folder INDEXME_STORE names.
            Environment.SetEnvironmentVariable("INDEXME_STORE", Directory.CreateDirectory(Path.Combine(folder, "store")).FullName);
        }

        public void Dispose() { Directory.Delete(folder, true); }

        private string MakeFile(string name, string text)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        private string[] Names(string dir)
        {
            // Sorted by name so comparisons do not depend on directory listing order.
            return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// A batch holding six PDFs named with a document id at character 18, closed for processing:
        /// its result holds twelve files, more than one page of 10.
        /// </summary>
        private string ClosedBatch()
        {
            Assert.True(indexMe.Connect("user", "secret"));
            string batch = indexMe.CreateBatch("batch", false, "BE0123456789", "Acme");
            // Names run 201801010000000000DOC01.pdf to DOC06.pdf: the 18-character prefix puts the
            // id at character 18, and each file's text is its number.
            indexMe.addMultipuleDocumentsToExistingBatch(batch, Enumerable.Range(1, 6).Select(i => MakeFile("201801010000000000DOC0" + i + ".pdf", "" + i)).ToArray());
            Assert.True(indexMe.CloseBatchAndProcessInvoice(batch, true, false));
            return batch;
        }

        [Fact]
        public void Connect_NeedsUserNameAndPassword()
        {
            // A new instance with an empty password is refused.
            Assert.False(new IndexMe().Connect("user", ""));
            Assert.True(indexMe.Connect("user", "secret"));
        }

        [Fact]
        public void CreateFolderAndBatch_OneFolderPerVatNumber()
        {
            indexMe.Connect("user", "secret");

            // The folder id is the name and VAT number joined by an underscore; asking again with
            // another name but the same VAT number returns the existing folder.
            Assert.Equal("Acme_BE0123456789", indexMe.CreateFolder("Acme", "BE0123456789").id);
            Assert.Equal("Acme_BE0123456789", indexMe.CreateFolder("Other", "BE0123456789").id);
            string first = indexMe.CreateBatch("one", false, "BE0123456789", "Acme");
            string second = indexMe.CreateBatch("two", true, "BE0123456789", "Acme");
            Assert.NotEqual("", first);
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void AddDocuments_ThenCheckBatchIfReady_DownloadsEachDocumentWithItsInvoiceXml()
        {
            indexMe.Connect("user", "secret");
            string batch = indexMe.CreateBatch("batch", false, "BE0123456789", "Acme");
            string output = Path.Combine(folder, "out");

            // An empty path is refused and adds nothing.
            Assert.False(indexMe.addDocumentToExistingBatch(batch, ""));
            Assert.True(indexMe.addDocumentToExistingBatch(batch, MakeFile("a.pdf", "a")));
            Assert.True(indexMe.addMultipuleDocumentsToExistingBatch(batch, new[] { MakeFile("b.pdf", "b"), MakeFile("c.pdf", "c") }));
            // Before the batch is closed, no result is ready and an empty string comes back.
            Assert.Equal("", indexMe.CheckBatchIfReady(batch, false, "", false));
            Assert.True(indexMe.CloseBatchAndProcessInvoice(batch, false, true));

            string result = indexMe.CheckBatchIfReady(batch, false, "", false);
            Assert.NotEqual("", result);
            // Asking to download with an empty output folder gives an empty result, even though
            // the batch is ready.
            Assert.Equal("", indexMe.CheckBatchIfReady(batch, true, "", false));
            // With an output folder, the same result id comes back and the files are written
            // there.
            Assert.Equal(result, indexMe.CheckBatchIfReady(batch, true, output, false));
            // Each document is written next to its result, named by appending .xml to the full
            // file name.
            Assert.Equal(new[] { "a.pdf", "a.pdf.xml", "b.pdf", "b.pdf.xml", "c.pdf", "c.pdf.xml" }, Names(output));
            // The result XML is an invoice that names its document and holds no recognised values.
            Assert.Equal(new[] { Path.Combine(output, "b.pdf.xml"), null }, indexMe.getInvoiceInfoFromFile(Path.Combine(output, "b.pdf.xml"), new[] { "path", "number" }));
        }

        [Fact]
        public void DownloadWithResultBatch_OnlyXml_AndDownloadWithDocId()
        {
            // The result id of the closed batch is read without downloading, then used by both
            // download calls.
            string result = indexMe.CheckBatchIfReady(ClosedBatch(), false, "", false);
            string xml = Path.Combine(folder, "xml"), byId = Path.Combine(folder, "byId");

            // true writes only the result XML files, one for each of the six documents.
            indexMe.DownloadWithResultBatch(result, xml, true);
            Assert.Equal(Enumerable.Range(1, 6).Select(i => "201801010000000000DOC0" + i + ".pdf.xml"), Names(xml));
            // DOC02 matches one document, which comes with its XML; DOC09 matches none of DOC01 to
            // DOC06, so the call returns false.
            Assert.True(indexMe.DownloadWithDOCID(result, byId, "DOC02"));
            Assert.Equal(new[] { "201801010000000000DOC02.pdf", "201801010000000000DOC02.pdf.xml" }, Names(byId));
            Assert.False(indexMe.DownloadWithDOCID(result, byId, "DOC09"));
        }

        [Fact]
        public void CloseBatch_KeepsDocumentsThatShareABaseName_EachWithItsOwnResult()
        {
            indexMe.Connect("user", "secret");
            string batch = indexMe.CreateBatch("batch", false, "BE0123456789", "Acme");
            string output = Path.Combine(folder, "out");
            // Three documents share the base name doc; each keeps its extension, and its result
            // appends .xml, so none overwrite another.
            indexMe.addMultipuleDocumentsToExistingBatch(batch, new[] { MakeFile("doc.pdf", "pdf"), MakeFile("doc.png", "png"), MakeFile("doc.xml", "<Invoice><Number>F-7</Number></Invoice>") });
            Assert.True(indexMe.CloseBatchAndProcessInvoice(batch, false, true));

            Assert.NotEqual("", indexMe.CheckBatchIfReady(batch, true, output, false));
            Assert.Equal(new[] { "doc.pdf", "doc.pdf.xml", "doc.png", "doc.png.xml", "doc.xml", "doc.xml.xml" }, Names(output));
            // doc.xml is itself read as an invoice, and its Number element gives F-7.
            Assert.Equal(new[] { "F-7" }, indexMe.getInvoiceInfoFromFile(Path.Combine(output, "doc.xml"), new[] { "number" }));
        }

        [Fact]
        public void DeleteFilesFromServer_AndDeleteBatch()
        {
            string batch = ClosedBatch();
            string result = indexMe.CheckBatchIfReady(batch, false, "", false);
            string output = Path.Combine(folder, "out");

            // After the result's files are deleted, downloading it writes nothing.
            indexMe.deleteFilesFromServer(result);
            indexMe.DownloadWithResultBatch(result, output, false);
            Assert.Empty(Names(output));
            Assert.True(indexMe.deleteBatch(batch));
            // Once the batch is deleted, asking about it gives an empty string.
            Assert.Equal("", indexMe.CheckBatchIfReady(batch, false, "", false));
        }

        [Fact]
        public void ModifyMetadata_WritesValuesThatInvoiceInfoReadsBack()
        {
            // The subfolder must exist before MakeFile writes into it through Path.Combine.
            Directory.CreateDirectory(Path.Combine(folder, "invoices"));
            string first = MakeFile("invoices/1.xml", "<Invoice Document=\"1.pdf\" />");
            MakeFile("invoices/2.xml", "<Invoice><Number>F-2</Number><AmountTTC>50</AmountTTC></Invoice>");
            string other = MakeFile("invoices/3.xml", "<Other />");
            string[] keys = { "number", "date", "currency", "amountttc", "vcscode", "discount" };

            // Keys and values pair by position; all six are known keys, so the write succeeds.
            Assert.True(indexMe.modifyMetadata_XML(first, keys, new[] { "F-1", "2024-03-01", "EUR", "121.50", "+++090/9337/55493+++", "5" }));
            // An unknown key makes the whole call return false.
            Assert.False(indexMe.modifyMetadata_XML(first, new[] { "unknown" }, new[] { "x" }));
            // No type is stored until creditnote is written; reading it then gives CreditNote.
            Assert.Equal(new string[] { null }, indexMe.getInvoiceInfoFromFile(first, new[] { "type" }));
            Assert.True(indexMe.modifyMetadata_XML(first, new[] { "creditnote" }, new[] { "CreditNote" }));
            Assert.Equal(new[] { "CreditNote" }, indexMe.getInvoiceInfoFromFile(first, new[] { "type" }));
            // The date written as 2024-03-01 reads back as DateTime.ToString of that day, so the
            // expected text follows the current culture.
            Assert.Equal(new[] { "F-1", new DateTime(2024, 3, 1).ToString(), "EUR", "121.50", "+++090/9337/55493+++", "5" }, indexMe.getInvoiceInfoFromFile(first, keys));
            // Values are flattened per file in file order: 1.xml's two, then 2.xml's two; 3.xml is
            // no invoice and adds nothing.
            Assert.Equal(new[] { "F-1", "121.50", "F-2", "50" }, indexMe.getInvoiceInfoFromFolder(Path.Combine(folder, "invoices"), new[] { "number", "amountttc" }));
            // a document that is no invoice gives no values and takes none
            Assert.Equal(new string[] { null, null }, indexMe.getInvoiceInfoFromFile(other, new[] { "path", "number" }));
            Assert.False(indexMe.modifyMetadata_XML(other, new[] { "number" }, new[] { "F-3" }));
        }

        [Fact]
        public void BasesVatNumbersAndBankAccounts_FromFile()
        {
            string file = MakeFile("lists.xml", "<Invoice><Bases><Base Rate=\"21\" Amount=\"100\" /><Base Rate=\"6\" Amount=\"50.00\" /></Bases>"
                + "<VATNumbers><VATCode>BE1</VATCode><VATCode>BE1</VATCode><VATCode>BE2</VATCode></VATNumbers>"
                + "<BankAccounts><AccountNumber>BE71096123456769</AccountNumber><AccountNumber /></BankAccounts></Invoice>");

            // Each base reads as rate:amount, with the amount text kept as written, so 50.00 stays
            // 50.00.
            Assert.Equal(new[] { "21:100", "6:50.00" }, indexMe.getBasesFromFile(file));
            // A repeated VAT code yields null in its position rather than being dropped, so three
            // entries give BE1, null, BE2.
            Assert.Equal(new[] { "BE1", null, "BE2" }, indexMe.getVATnumbersFromFile(file));
            // An empty AccountNumber element yields null.
            Assert.Equal(new[] { "BE71096123456769", null }, indexMe.getBankAccountFromFile(file));

            string other = MakeFile("other.xml", "<Other />");
            // A document without the invoice root gives empty arrays rather than null.
            Assert.Empty(indexMe.getBasesFromFile(other));
            Assert.Empty(indexMe.getVATnumbersFromFile(other));
            Assert.Empty(indexMe.getBankAccountFromFile(other));
        }
    }
}
