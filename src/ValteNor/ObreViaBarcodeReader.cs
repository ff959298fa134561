/*
 * Reads barcodes from an image or PDF file through the DTKBarReader library, using settings
 * collected beforehand. The public setters only record values in the fields. Each ReadBarcodes or
 * ReadBarcodesOnlocation call creates a new BarcodeReader, adds license keys, applies the stored
 * settings through the private overloads in LoadSettings, reads the file and joins the decoded
 * strings. When the file exists, the reader is disposed and Reset restores the defaults, so
 * settings made before one read do not carry into the next. Failures come back as a string
 * starting with "ERROR" followed by the message held in Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using DTKBarReader;

namespace ValteNor
{
    public class ObreViaBarcodeReader
    {
        /// <summary>
        /// Message for the last failed read; it is cleared at the start of each read and appended
        /// after "ERROR\r\n" when no barcodes are returned.
        /// </summary>
        private string Error = "";

        #region Settings
        private bool lbRender = false;

        /// <summary>
        /// Bit flags OR-ed together by AddBarcodeType; for example AddBarcodeType(1) then
        /// AddBarcodeType(4) leaves 5, and zero means no types were added.
        /// </summary>
        private int liBarcodeTypes = 0;
        private int liBarcodeOrientations = 0;
        
        /// <summary>
        /// Passed unchanged to BarcodeReader.ScanInterval; Reset restores it to 1.
        /// </summary>
        private int liScaninterval = 1;

        private bool lbImageDespecle = false;
        private bool lbImageSharp = false;
        private bool lbImageDilate = false;

        #endregion Settings

        #region ExtraParams
        /// <summary>
        /// Parallel to laParamValues: entry i of each list forms one name/value pair, and the lists
        /// stay aligned because SetExtraParameter appends to both together.
        /// </summary>
        private List<string> laParamNames = new List<string>();
        private List<int> laParamValues = new List<int>();
        #endregion ExtraParams

        public ObreViaBarcodeReader()
        {
            // Lets the runtime find the DTK.BarReader assembly through ResolveThirdPartyLibrary
            // when normal probing fails.
            AppDomain.CurrentDomain.AssemblyResolve +=
            new ResolveEventHandler(ResolveThirdPartyLibrary);
        }

        private static Assembly ResolveThirdPartyLibrary(Object sender, ResolveEventArgs args)
        {
            // Only requests whose assembly name contains DTK.BarReader are handled; for any other
            // name null is returned, so the runtime's usual load failure proceeds.
            if (args.Name.Contains("DTK.BarReader"))
            {
                try
                {
                    // LoadFrom resolves the relative file name against the current directory; a
                    // load exception is written to the console and the method falls through to
                    // return null.
                    if (IntPtr.Size == 8)
                        return Assembly.LoadFrom("DTK.BarReader.dll");
                    else
                        return Assembly.LoadFrom("DTK.BarReader.dll");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            return null;
        }

        private void Reset()
        {
            lbRender = false;

            liBarcodeTypes = 0;
            liBarcodeOrientations = 0;

            liScaninterval = 1;

            lbImageDespecle = false;
            lbImageSharp = false;
            lbImageDilate = false;

            // New lists are created rather than cleared, which drops every extra parameter from
            // the previous read.
            laParamNames = new List<string>();
            laParamValues = new List<int>();
        }

        private void SetLicense(BarcodeReader barReader)
        {
            // Authenticate Bar Reader
            barReader.LicenseManager.AddLicenseKey("YOUR-LICENSE-KEY-1");
            barReader.LicenseManager.AddLicenseKey("YOUR-LICENSE-KEY-2");
        }

        private void LoadSettings(BarcodeReader barReader)
        {
            // SetExtraParameter runs after RenderPDF, so caller-supplied extra parameters are
            // applied after the DILATE_KSIZE value set there.
            AddBarcodeType(barReader);
            AddBarcodeOrientation(barReader);
            RenderPDF(barReader);
            SetScanInterval(barReader);
            SetExtraParameter(barReader);

            DoImageOptimalisation(barReader);
        }

        public void AddBarcodeType(int liBarcodeType)
        {
            liBarcodeTypes |= liBarcodeType;
        }
        private void AddBarcodeType(BarcodeReader barReader)
        {
            // The stored flags are OR-ed into the reader's current types, so any types the reader
            // already has are kept.
            barReader.BarcodeTypes = (BarcodeTypeEnum)((int)barReader.BarcodeTypes | (int)liBarcodeTypes);
        }

        public void AddBarcodeOrientation(int liBarcodeOrientation)
        {
            liBarcodeOrientations |= liBarcodeOrientation;
        }
        private void AddBarcodeOrientation(BarcodeReader barReader)
        {
            barReader.BarcodeOrientation = (BarcodeOrientationEnum)((int)barReader.BarcodeOrientation | (int)liBarcodeOrientations);
        }

        public void RenderPDF()
        {
            lbRender = true;
        }
        private void RenderPDF(BarcodeReader barReader)
        {
            // This applies only after RenderPDF() was called: PDF pages are then rendered at 300
            // DPI before recognition, with DILATE_KSIZE set to 3.
            if (lbRender)
            {
                barReader.PDFReadingType = DTKBarReader.PDFReadingTypeEnum.ptRenderAndRecognize;
                barReader.PDFRenderDPI = 300;
                barReader.SetExtraParam("DILATE_KSIZE", 3);
            }
        }

        public void SetScanInterval(int Interval)
        {
            liScaninterval = Interval;
        }
        private void SetScanInterval(BarcodeReader barReader)
        {
            barReader.ScanInterval = liScaninterval;
        }

        public void SetExtraParameter(string ParamName, int ParamValue)
        {
            laParamNames.Add(ParamName);
            laParamValues.Add(ParamValue);
        }
        private void SetExtraParameter(BarcodeReader barReader)
        {
            // Names and values are taken by the same index, so extra parameters are applied in the
            // order the SetExtraParameter calls were made.
            for (int i = 0; i < laParamNames.Count(); i++)
            {
                barReader.SetExtraParam(laParamNames[i], laParamValues[i]);
            }
        }

        public void DoImageOptimalisation(bool lbDespecle, bool lbSharp, bool lbDilate)
        {
            lbImageDespecle = lbDespecle;
            lbImageSharp = lbSharp;
            lbImageDilate = lbDilate;
        }
        private void DoImageOptimalisation(BarcodeReader barReader)
        {
            // Each flag is written as 1 when set and 0 otherwise, so a flag left false still sets
            // the reader option to 0.
            if (lbImageSharp)
            {
                barReader.ImageSharp = 1;
            }
            else
            {
                barReader.ImageSharp = 0;
            }

            if (lbImageDespecle)
            {
                barReader.ImageDespeckle = 1;
            }
            else
            {
                barReader.ImageDespeckle = 0;
            }

            if (lbImageDilate)
            {
                barReader.ImageDilate = 1;
            }
            else
            {
                barReader.ImageDilate = 0;
            }
        }

        public string ReadBarcodes(string lsFile)
        {
            string loBarcodes = "";

            // Error is cleared first so that a message from an earlier call cannot appear in this
            // result.
            Error = "";
            BarcodeReader barReader = new BarcodeReader("YOUR-DEVELOPER-KEY");

            SetLicense(barReader);

            // When the file is missing, no read happens and the stored settings are kept for the
            // next call, because Reset runs only in this branch.
            if(System.IO.File.Exists(lsFile))
            {
                ReadFile(barReader, lsFile);
                loBarcodes = GetBarcodeString(barReader);

                barReader.Dispose();
                Reset();
            }
            else
            {
                Error = "File " + lsFile + " does not exist!";
            }
            

            // An empty string means either no barcodes were found or a failure occurred; in the
            // first case Error is still empty, so the result is just "ERROR\r\n".
            if (loBarcodes == "")
            {
                return "ERROR\r\n" + Error;
            }
            else
                return loBarcodes;
        }

        /// <summary>
        /// Works like ReadBarcodes, but scanning is limited to the rectangle given by IN_X, IN_Y,
        /// IN_Width and IN_Height.
        /// </summary>
        public string ReadBarcodesOnlocation(string lsFile, int IN_X, int IN_Y, int IN_Width, int IN_Height)
        {
            string loBarcodes = "";

            Error = "";
            BarcodeReader barReader = new BarcodeReader("YOUR-DEVELOPER-KEY");

            SetLicense(barReader);

            if (System.IO.File.Exists(lsFile))
            {
                ReadFileOnLocation(barReader, lsFile, IN_X, IN_Y, IN_Width, IN_Height);
                loBarcodes = GetBarcodeString(barReader);

                barReader.Dispose();
                Reset();
            }
            else
            {
                Error = "File " + lsFile + " does not exist!";
            }


            if (loBarcodes == "")
            {
                return "ERROR\r\n" + Error;
            }
            else
                return loBarcodes;
        }
        
        private bool ReadFile(BarcodeReader barReader, string lsFile)
        {
            try
            {
                LoadSettings(barReader);
                // These values are set after LoadSettings, so they take precedence over anything
                // set there: local block-based thresholding and all eight orientations in
                // 45-degree steps.
                barReader.ThresholdMode = ThresholdModeEnum.tmLocalBlockBased;

                barReader.BarcodeOrientation = DTKBarReader.BarcodeOrientationEnum.bo0 | DTKBarReader.BarcodeOrientationEnum.bo45 | DTKBarReader.BarcodeOrientationEnum.bo90 | DTKBarReader.BarcodeOrientationEnum.bo135 | DTKBarReader.BarcodeOrientationEnum.bo180 | DTKBarReader.BarcodeOrientationEnum.bo225 | DTKBarReader.BarcodeOrientationEnum.bo270 | DTKBarReader.BarcodeOrientationEnum.bo315;
                // When the type flags equal btUnknown, every enum value except AllSupported and
                // btUnknown is OR-ed in, one at a time.
                if (barReader.BarcodeTypes == DTKBarReader.BarcodeTypeEnum.btUnknown)
                {
                    foreach (DTKBarReader.BarcodeTypeEnum standardType in Enum.GetValues(typeof(DTKBarReader.BarcodeTypeEnum)))
                    {
                        if (!standardType.Equals(DTKBarReader.BarcodeTypeEnum.AllSupported) && !standardType.Equals(DTKBarReader.BarcodeTypeEnum.btUnknown)) barReader.BarcodeTypes |= standardType;
                    }
                }
                barReader.ReadFromFile(lsFile);
                return true;
            }
            catch
            {
                // Any exception from applying the settings or reading the file ends here; the
                // caller still collects whatever Barcodes the reader holds.
                Error = "Unable to load File!";
                return false;
            }
        }

        private bool ReadFileOnLocation(BarcodeReader barReader, string lsFile, int IN_X, int IN_Y, int IN_Width, int IN_Height)
        {
            try
            {
                LoadSettings(barReader);
                barReader.ThresholdMode = ThresholdModeEnum.tmLocalBlockBased;

                barReader.BarcodeOrientation = DTKBarReader.BarcodeOrientationEnum.bo0 | DTKBarReader.BarcodeOrientationEnum.bo45 | DTKBarReader.BarcodeOrientationEnum.bo90 | DTKBarReader.BarcodeOrientationEnum.bo135 | DTKBarReader.BarcodeOrientationEnum.bo180 | DTKBarReader.BarcodeOrientationEnum.bo225 | DTKBarReader.BarcodeOrientationEnum.bo270 | DTKBarReader.BarcodeOrientationEnum.bo315;

                // The arguments are Rectangle(x, y, width, height); for example (100, 50, 200, 80)
                // spans x 100 to 299 and y 50 to 129.
                barReader.ScanRectangle = new System.Drawing.Rectangle(IN_X, IN_Y, IN_Width, IN_Height);

                if (barReader.BarcodeTypes == DTKBarReader.BarcodeTypeEnum.btUnknown)
                {
                    foreach (DTKBarReader.BarcodeTypeEnum standardType in Enum.GetValues(typeof(DTKBarReader.BarcodeTypeEnum)))
                    {
                        if (!standardType.Equals(DTKBarReader.BarcodeTypeEnum.AllSupported) && !standardType.Equals(DTKBarReader.BarcodeTypeEnum.btUnknown)) barReader.BarcodeTypes |= standardType;
                    }
                }
                barReader.ReadFromFile(lsFile);
                return true;
            }
            catch
            {
                Error = "Unable to load File!";
                return false;
            }
        }

        /// <summary>
        /// Each decoded string is followed by CRLF, so two barcodes "A" and "B" give "A\r\nB\r\n".
        /// No barcodes give "", which the callers turn into an error result.
        /// </summary>
        private string GetBarcodeString(BarcodeReader barReader)
        {
            string loBarcodes = "";

            if (barReader.Barcodes.Length == 0)
            {
                return loBarcodes;
            }
            else
            {
                foreach (Barcode oBarcode in barReader.Barcodes)
                {
                    loBarcodes += oBarcode.BarcodeString;
                    loBarcodes += "\r\n";
                }
                return loBarcodes;
            }
        }
    }
}
