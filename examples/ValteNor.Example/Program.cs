using System;
using System.IO;
using ValteNor;

namespace ValteNor.Example
{
    /// <summary>
    /// Calls the ValteNor jobs on the files given and prints what comes back: barcodes and cloud OCR
    /// for images, OCR for PDFs, invoice data for XML. With INDEXME_STORE set, the files are also
    /// sent to the indexing service as one batch and the result batch is downloaded.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string output = Path.Combine(Path.GetTempPath(), "valtenor-example");
            Directory.CreateDirectory(output);
            foreach (string file in args)
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                Console.WriteLine("== " + file);
                if (extension == ".pdf")
                {
                    string searchable = Path.Combine(output, Path.GetFileNameWithoutExtension(file) + "-ocr.pdf");
                    Console.WriteLine("OcrFile: " + new ObreViaOCR().OcrFile("", "", file, searchable, "", "English") + " -> " + searchable);
                    Console.WriteLine("OcrZone page 1: " + new ObreViaOCR().OcrZone("", "", file, 0, 300, 0, 600, 1, "", "English"));
                }
                else if (extension == ".xml")
                {
                    Console.WriteLine("Invoice: " + string.Join(" | ", new IndexMe().getInvoiceInfoFromFile(file, new[] { "path", "number", "date", "currency", "amountttc", "vcscode" })));
                }
                else
                {
                    Console.Write("Barcodes: " + new ObreViaBarcodeReader().ReadBarcodes(file));
                    Console.WriteLine();
                    Console.WriteLine("Cloud OCR: " + new ObreViaAbbyyCloudEngine().Convert("example", "example", file, output) + " -> " + output);
                }
            }

            if (Environment.GetEnvironmentVariable("INDEXME_STORE") != null && args.Length > 0)
            {
                IndexMe indexMe = new IndexMe();
                Console.WriteLine("Connect: " + indexMe.Connect("example", "example"));
                string batch = indexMe.CreateBatch("example", false, "BE0123456789", "Example");
                Console.WriteLine("Batch: " + batch + ", added: " + indexMe.addMultipuleDocumentsToExistingBatch(batch, args));
                Console.WriteLine("Closed: " + indexMe.CloseBatchAndProcessInvoice(batch, false, false));
                Console.WriteLine("Result batch: " + indexMe.CheckBatchIfReady(batch, true, output, false) + " -> " + output);
            }
        }
    }
}
