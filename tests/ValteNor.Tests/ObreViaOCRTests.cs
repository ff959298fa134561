using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ValteNor;
using Xunit;

namespace ValteNor.Tests
{
    public class ObreViaOCRTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { Directory.Delete(folder, true); }

        /// <summary>
        /// An A4 page holding a scan (150 dpi) with two lines: the first about 96 to 130 points from the top,
        /// the second about 288 to 322.
        /// </summary>
        private string MakeScannedPdf()
        {
            string png = Path.Combine(folder, "scan.png"), pdf = Path.Combine(folder, "scan.pdf");
            using (Bitmap scan = new Bitmap(1240, 1754))
            using (Graphics g = Graphics.FromImage(scan))
            using (Font font = new Font("DejaVu Sans", 48))
            {
                g.Clear(Color.White);
                g.DrawString("Invoice total paid", font, Brushes.Black, 150, 200);
                g.DrawString("Order 4711 shipped", font, Brushes.Black, 150, 600);
                scan.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            }
            using (PdfDocument document = new PdfDocument())
            {
                PdfPage page = document.AddPage();
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                using (XImage image = XImage.FromFile(png))
                    gfx.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
                document.Save(pdf);
            }
            return pdf;
        }

        [Fact]
        public void OcrFile_WritesPdfWithTextLayer()
        {
            string output = Path.Combine(folder, "searchable.pdf");

            Assert.Equal(0, new ObreViaOCR().OcrFile("key", "dev", MakeScannedPdf(), output, "", "English"));

            Process text = Process.Start(new ProcessStartInfo("pdftotext", "\"" + output + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            // the words, whichever blocks the layout analysis puts them in
            string layer = System.Text.RegularExpressions.Regex.Replace(text.StandardOutput.ReadToEnd(), @"\s+", " ");
            Assert.Contains("Invoice total paid", layer);
            Assert.Contains("Order 4711 shipped", layer);
        }

        [Fact]
        public void OcrZone_ReadsOnlyTheZone()
        {
            string zone = new ObreViaOCR().OcrZone("key", "dev", MakeScannedPdf(), 270, 340, 0, 595, 1, "", "Dutch");

            Assert.Equal("Order 4711 shipped", zone);
        }
    }
}
