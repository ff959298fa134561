// Stand-in for the DTK barcode reader SDK (namespace DTKBarReader): only the members that
// src/ValteNor/ObreViaBarcodeReader.cs calls. Decoding is handed on to ZXing.Net. A PDF is read
// with PDFReadingType ptRenderAndRecognize only: poppler's pdftoppm renders its pages at PDFRenderDPI
// and each page is read as an image. Reading a PDF's embedded images (ptRecognize) is not rebuilt:
// such a PDF fails to load.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using ZXing;

namespace DTKBarReader
{
    [Flags]
    public enum BarcodeTypeEnum
    {
        btUnknown = 0,
        btCode128 = 1,
        btCode39 = 2,
        btCode93 = 4,
        btCodabar = 8,
        btEAN13 = 16,
        btEAN8 = 32,
        btUPCA = 64,
        btUPCE = 128,
        btInterleaved2of5 = 256,
        btQRCode = 512,
        btDataMatrix = 1024,
        btPDF417 = 2048,
        btAztec = 4096,
        AllSupported = 8191
    }

    [Flags]
    public enum BarcodeOrientationEnum
    {
        bo0 = 1, bo45 = 2, bo90 = 4, bo135 = 8, bo180 = 16, bo225 = 32, bo270 = 64, bo315 = 128
    }

    public enum PDFReadingTypeEnum { ptRecognize, ptRenderAndRecognize }

    public enum ThresholdModeEnum { tmAutomatic, tmFixed, tmLocalBlockBased }

    /// <summary>
    /// Keeps the keys it is given; judges none.
    /// </summary>
    public class LicenseManager
    {
        private readonly List<string> keys = new List<string>();

        public void AddLicenseKey(string key)
        {
            keys.Add(key);
        }
    }

    public class Barcode
    {
        public string BarcodeString { get; internal set; }
    }

    public class BarcodeReader : IDisposable
    {
        private static readonly Dictionary<BarcodeTypeEnum, BarcodeFormat> formats = new Dictionary<BarcodeTypeEnum, BarcodeFormat>
        {
            { BarcodeTypeEnum.btCode128, BarcodeFormat.CODE_128 }, { BarcodeTypeEnum.btCode39, BarcodeFormat.CODE_39 },
            { BarcodeTypeEnum.btCode93, BarcodeFormat.CODE_93 }, { BarcodeTypeEnum.btCodabar, BarcodeFormat.CODABAR },
            { BarcodeTypeEnum.btEAN13, BarcodeFormat.EAN_13 }, { BarcodeTypeEnum.btEAN8, BarcodeFormat.EAN_8 },
            { BarcodeTypeEnum.btUPCA, BarcodeFormat.UPC_A }, { BarcodeTypeEnum.btUPCE, BarcodeFormat.UPC_E },
            { BarcodeTypeEnum.btInterleaved2of5, BarcodeFormat.ITF }, { BarcodeTypeEnum.btQRCode, BarcodeFormat.QR_CODE },
            { BarcodeTypeEnum.btDataMatrix, BarcodeFormat.DATA_MATRIX }, { BarcodeTypeEnum.btPDF417, BarcodeFormat.PDF_417 },
            { BarcodeTypeEnum.btAztec, BarcodeFormat.AZTEC }
        };

        private readonly Dictionary<string, int> extraParams = new Dictionary<string, int>();

        public BarcodeReader(string developerKey)
        {
            LicenseManager = new LicenseManager();
            Barcodes = new Barcode[0];
        }

        public LicenseManager LicenseManager { get; private set; }
        public BarcodeTypeEnum BarcodeTypes { get; set; }
        public BarcodeOrientationEnum BarcodeOrientation { get; set; }
        public PDFReadingTypeEnum PDFReadingType { get; set; }
        public int PDFRenderDPI { get; set; }
        /// <summary>
        /// ScanInterval, ImageSharp, ImageDespeckle, ImageDilate, ThresholdMode and SetExtraParam
        /// values are stored in this stub but never applied when decoding, unlike the SDK, whose
        /// reading uses them.
        /// </summary>
        public int ScanInterval { get; set; }
        public int ImageSharp { get; set; }
        public int ImageDespeckle { get; set; }
        public int ImageDilate { get; set; }
        public ThresholdModeEnum ThresholdMode { get; set; }
        public Rectangle ScanRectangle { get; set; }
        public Barcode[] Barcodes { get; private set; }

        public void SetExtraParam(string name, int value)
        {
            extraParams[name] = value;
        }

        /// <summary>
        /// Reads the image, or each rendered page of a PDF (only inside ScanRectangle when one is set;
        /// a page it does not meet holds no barcode), and fills Barcodes.
        /// </summary>
        public void ReadFromFile(string fileName)
        {
            if (!fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                Barcodes = Read(fileName);
                return;
            }
            if (PDFReadingType != PDFReadingTypeEnum.ptRenderAndRecognize)
            {
                throw new NotSupportedException("Only rendered PDF pages are read.");
            }
            string pages = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("pdftoppm", "-r " + PDFRenderDPI + " -png \"" + fileName + "\" \"" + Path.Combine(pages, "page") + "\"") { UseShellExecute = false, RedirectStandardError = true };
                using (Process process = Process.Start(start))
                {
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new IOException(error);
                    }
                }
                Barcodes = Directory.GetFiles(pages, "page*.png").OrderBy(page => page).SelectMany(Read).ToArray();
            }
            finally
            {
                Directory.Delete(pages, true);
            }
        }

        private Barcode[] Read(string imageFile)
        {
            using (Bitmap image = new Bitmap(imageFile))
            {
                Rectangle area = ScanRectangle.IsEmpty ? new Rectangle(Point.Empty, image.Size) : Rectangle.Intersect(ScanRectangle, new Rectangle(Point.Empty, image.Size));
                if (area.Width == 0 || area.Height == 0)
                {
                    return new Barcode[0];
                }
                using (Bitmap scanned = image.Clone(area, image.PixelFormat))
                {
                    ZXing.BarcodeReader reader = new ZXing.BarcodeReader();
                    reader.Options.PossibleFormats = formats.Where(f => (BarcodeTypes & f.Key) != 0).Select(f => f.Value).ToList();
                    reader.Options.TryHarder = true;
                    // Any orientation beside upright lets ZXing turn the image.
                    reader.AutoRotate = (BarcodeOrientation & ~BarcodeOrientationEnum.bo0) != 0;
                    Result[] results = reader.DecodeMultiple(scanned) ?? new Result[0];
                    return results.Select(r => new Barcode { BarcodeString = r.Text }).ToArray();
                }
            }
        }

        public void Dispose()
        {
            Barcodes = new Barcode[0];
        }
    }
}
