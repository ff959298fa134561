using System;
using System.Drawing;
using System.IO;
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
        public void ReadBarcodes_MissingFileOrNoBarcode_ReturnsError()
        {
            string missing = Path.Combine(folder, "missing.png");
            string blank = Path.Combine(folder, "blank.png");
            using (Bitmap page = new Bitmap(200, 200))
                page.Save(blank, System.Drawing.Imaging.ImageFormat.Png);
            ObreViaBarcodeReader reader = new ObreViaBarcodeReader();

            Assert.Equal("ERROR\r\nFile " + missing + " does not exist!", reader.ReadBarcodes(missing));
            Assert.Equal("ERROR\r\n", reader.ReadBarcodes(blank));
        }
    }
}
