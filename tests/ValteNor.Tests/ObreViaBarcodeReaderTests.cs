using System;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ValteNor;
using Xunit;
using ZXing;

namespace ValteNor.Tests
{
    public class ObreViaBarcodeReaderTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { Directory.Delete(folder, true); }

        /// <summary>
        /// A white page with a Code 128 barcode at the left and a QR code at the right.
        /// </summary>
        private string MakePage()
        {
            string file = Path.Combine(folder, "page.png");
            using (Bitmap page = new Bitmap(900, 300))
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                BarcodeWriter code128 = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = { Width = 400, Height = 150, Margin = 10 } };
                BarcodeWriter qr = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200, Margin = 4 } };
                g.DrawImage(code128.Write("INV-2026-0042"), 20, 50);
                g.DrawImage(qr.Write("VAT BE0123456789"), 650, 40);
                page.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void ReadBarcodes_ReturnsEachValueFollowedByCrlf()
        {
            string result = new ObreViaBarcodeReader().ReadBarcodes(MakePage());

            Assert.Contains("INV-2026-0042\r\n", result);
            Assert.Contains("VAT BE0123456789\r\n", result);
        }

        [Fact]
        public void ReadBarcodesOnlocation_ReadsOnlyInsideTheRectangle()
        {
            string result = new ObreViaBarcodeReader().ReadBarcodesOnlocation(MakePage(), 600, 0, 300, 300);

            Assert.Equal("VAT BE0123456789\r\n", result);
        }

        [Fact]
        public void ReadBarcodes_PdfPagesAreRenderedWhenAsked()
        {
            // The page (900 by 300 pixels) fills a 216 by 72 point page: 300 dpi gives it back pixel for pixel.
            string pdf = Path.Combine(folder, "codes.pdf");
            using (PdfDocument document = new PdfDocument())
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(216);
                page.Height = XUnit.FromPoint(72);
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                using (XImage image = XImage.FromFile(MakePage()))
                    gfx.DrawImage(image, 0, 0, 216, 72);
                document.Save(pdf);
            }
            ObreViaBarcodeReader reader = new ObreViaBarcodeReader();

            Assert.Equal("ERROR\r\nUnable to load File!", reader.ReadBarcodes(pdf));
            reader.RenderPDF();
            string result = reader.ReadBarcodes(pdf);
            Assert.Contains("INV-2026-0042\r\n", result);
            Assert.Contains("VAT BE0123456789\r\n", result);
            reader.RenderPDF();
            Assert.Equal("VAT BE0123456789\r\n", reader.ReadBarcodesOnlocation(pdf, 600, 0, 300, 300));
        }

        [Fact]
        public void ReadBarcodes_MissingFileOrNoBarcodeOrRectangleOutside_ReturnsError()
        {
            string missing = Path.Combine(folder, "missing.png");
            string blank = Path.Combine(folder, "blank.png");
            using (Bitmap page = new Bitmap(200, 200))
                page.Save(blank, System.Drawing.Imaging.ImageFormat.Png);
            ObreViaBarcodeReader reader = new ObreViaBarcodeReader();

            Assert.Equal("ERROR\r\nFile " + missing + " does not exist!", reader.ReadBarcodes(missing));
            Assert.Equal("ERROR\r\n", reader.ReadBarcodes(blank));
            Assert.Equal("ERROR\r\n", reader.ReadBarcodesOnlocation(blank, 300, 300, 100, 100));
        }
    }
}
