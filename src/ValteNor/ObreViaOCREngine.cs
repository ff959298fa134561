/*
 * Declares the P/Invoke surface of ocrtools.dll, with the structs, enums, status codes and
 * language tables it uses. Native objects are opaque IntPtr handles: OCR_Init writes the document
 * handle that the load, save, OCR and field functions take, pagelist and input-field handles are
 * built separately and passed in, and OCR_Delete and the Release functions take them back. The
 * OCRp_ functions return a page-results handle that the region and symbol readers walk before
 * OCRp_FreePage. Two helpers wrap common calls, and IS_DS_SUCCESSFUL and IS_DS_FAILED classify the
 * int status every native call returns.
 */
using System;

namespace ValteNor
{
    public class ObreViaOCREngine
    {
        // Declaring the API functions
        // Pagelists functions
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_NewPagelist(out IntPtr pagelist);

        /// <summary>
        /// Pages are added one at a time to a handle from OCR_NewPagelist. That handle is the
        /// pagelist argument of OCR_MakeSearchable, OCR_GetText and OCR_PagesToInputFields.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern uint OCR_AddPage(IntPtr pagelist, uint Page);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern uint OCR_NumPages(IntPtr pagelist, out uint nPages);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_GetPageByIndex(IntPtr pagelist, uint nIndex, out uint nPage);

        /// <summary>
        /// The handle is an out parameter, so the caller's variable is overwritten with whatever
        /// the native side writes back. A copy of the handle kept elsewhere is not updated.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_ReleasePagelist(out IntPtr pagelist);

        // Field functions
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_NewInputFields(out IntPtr infields);

        /// <summary>
        /// PXO_InputField goes by value, so its three string fields are marshalled as BSTRs for the
        /// duration of the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern uint OCR_AddInputField(IntPtr infields, PXO_InputField InField);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern uint OCR_NumInputFields(IntPtr infields, out uint NumFields);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_GetInputFieldByIndex(IntPtr infields, uint nIndex, out PXO_InputField InField);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_ReleaseInputFields(out IntPtr infields);


        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_PagesToInputFields(IntPtr infields, PXO_InputField InField, IntPtr pagelist);

        /// <summary>
        /// Templates are saved from, and loaded into, an existing input-field handle. The file name
        /// is sent as a UTF-16 string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        unsafe public static extern int OCR_SaveTemplateW(IntPtr infields,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string fName);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        unsafe public static extern int OCR_LoadTemplateW(IntPtr infields,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string fName);



        // Main functions
        [System.Runtime.InteropServices.DllImport("ocrtools.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        unsafe public static extern int OCR_Init(out IntPtr pdf,
          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string key,
          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string devCode);

        /// <summary>
        /// The pdf handle comes from OCR_Init, whose key and devCode are marshalled as ANSI
        /// strings, while the W functions take UTF-16 file names.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        unsafe public static extern int OCR_LoadW(IntPtr pdf, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string fName);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        unsafe public static extern int OCR_SaveW(IntPtr pdf, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string fName);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_GetNumInputPages(IntPtr pdf, out uint nPages);


        /// <summary>
        /// Options is passed by reference but marked In, so changes the native side makes to it are
        /// not copied back into the managed struct.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_MakeSearchable(IntPtr pdf, [System.Runtime.InteropServices.In] ref PXO_Options Options, IntPtr pagelist);

        /// <summary>
        /// The text comes back as a BSTR; the marshaller turns it into a managed string and frees
        /// the native one, so the caller frees nothing. delim is passed as a wide string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_GetText(IntPtr pdf, ref PXO_Options Options,
           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string bstrTextOut,
            IntPtr pagelist, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string delim);

        // field functions and callback
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_GetField(IntPtr pdf, [System.Runtime.InteropServices.In] ref PXO_Options Options,
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string TextOut,
                                 PXO_InputField InField, uint Flags);

        /// <summary>
        /// Unlike OCR_GetField, which reads one PXO_InputField, this reads every field in an
        /// input-field handle into one string joined with delim.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_GetFields(IntPtr pdf, ref PXO_Options Options,
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string TextOut,
                                 IntPtr infields, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string delim, uint Flags);


        /// <summary>
        /// The marshaller builds a native function pointer from clbFn. The delegate must stay
        /// referenced in managed code while the native side may still call it, or the garbage
        /// collector can reclaim it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_SetCallback(IntPtr pdf, PXO_CALLBACK_FUNC clbFn, int clbParam);

        /// <summary>
        /// Takes the document handle from OCR_Init as an out parameter, like the Release functions.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCR_Delete(out IntPtr pdf);

        // fast OCR, no file save
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_Page(IntPtr pdf, uint npage, ref PXO_Options Options,
          out IntPtr PageResults, out OCR_RasterPageSettings RasterSettings);

        /// <summary>
        /// OCRp_Page and OCRp_Field OCR one page or one field without saving a file. They write a
        /// PageResults handle plus the raster settings that OCRp_RasterRectToPDF needs to map
        /// results back to PDF coordinates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_Field(IntPtr pdf, PXO_InputField InField, ref PXO_Options Options,
          out IntPtr PageResults, out OCR_RasterPageSettings RasterSettings);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_PageText(IntPtr PageResults,
           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string TextOut);

        //OCRp_RegionCountFromPage, OCRp_GetRegionFromPage,
        //OCRp_SymbolCountFromRegion, OCRp_GetSymbolFromRegion:
        //low-level page info functions

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_RegionCountFromPage(IntPtr PageResults, out uint RegionCount);

        /// <summary>
        /// Results are walked page, then region, then symbol: take the count with one call, then
        /// fetch each index below it with the next.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_GetRegionFromPage(IntPtr PageResults, uint Region, out IntPtr RegionResults);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_SymbolCountFromRegion(IntPtr RegionResults, out uint SymbolCount);

        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_GetSymbolFromRegion(IntPtr RegionResults, uint Symbol, out OCR_SymbolBox pSymbolBox);


        // convert rectangle in points on raster image into pdf numbers
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_RasterRectToPDF(RECT SourceRect, OCR_RasterPageSettings RasterSettings,
        out double left, out double bottom, out double right, out double top);

        /// <summary>
        /// Takes the page-results handle by ref so the native side can update the caller's variable
        /// when it frees the results.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ocrtools.dll")]
        unsafe public static extern int OCRp_FreePage(ref IntPtr PageResults);





        //helpers
        //MakeSearchable without referencing to a pagelist object
        unsafe public static int OCR_MakeSearchable_NoRef(IntPtr pdf, PXO_Options Options)
        {
            // Options is a by-value parameter, so the ref passed on points at this local copy, and
            // the caller's struct is untouched. The pagelist argument is a null handle.
            IntPtr ptr = System.IntPtr.Zero;
            return OCR_MakeSearchable(pdf, ref Options, ptr);
        }


        //Get text from a single field
        unsafe public static string OCR_GetTextOnZone(IntPtr pdf, PXO_Options Options, PXO_InputField Zone)
        {
            IntPtr ptr = System.IntPtr.Zero;
            string TextOut;
            // The literal 1 equals PXO_Origin_TopLeft in PXO_FieldInputFlags. The status is not
            // checked, so TextOut is whatever OCR_GetField wrote to it.
            int nStatus = OCR_GetField(pdf, ref Options, out TextOut, Zone, 1);
            return TextOut;
        }

        /// <summary>
        /// Every OCR_ERR_ value is negative and every OCR_WRN_ value is positive. That sign is what
        /// IS_DS_SUCCESSFUL and IS_DS_FAILED test.
        /// </summary>
        public const int OCR_OK = 0; // Success
        public const int OCR_ERR_NOTIMPL = -2113272656; // Missing language files
        public const int OCR_ERR_INVARG = -2113273855; // Invalid argument
        public const int OCR_ERR_MEMALLOC = -1039531032; // Memory allocation error
        public const int OCR_ERR_USER_BREAK = -1039531532; // Interrupted by user
        public const int OCR_WRN_USER_BREAK = 1107961616; // Interrupted by user
        public const int OCR_ERR_DOCNOTREAD = -2113263855; // Could not read file
        public const int OCR_ERR_WRONGPAGENUMBER = -2113263854; // Wrong page number
        public const int OCR_ERR_DOCHASNOPAGES = -2113263853; // File has no pages
        public const int OCR_ERR_NOTLICENSED = -2113263852; // OCR failed: the license has expired or the license key is invalid
        public const int OCR_WRN_NOTLICENSED = 1107961621; // Skipped page due to license expiration for pages or time

        public const int OCR_WRN_NORESULTS = 1107961622;    // No recognition results found

        public const int OCR_ERR_INTERNAL = -2113263849;   // Internal error occurred
        public const int OCR_ERR_POINTER = -2113263848;   // One of function pointers (for example, Options.ReadCallback) has invalid value
        public const int OCR_WRN_NOTROTATED = 1107961625;    // Document not rotated and document with all possible rotations was not saved here
        public const int OCR_WRN_FIELDBOUNDS = 1107961626;    // Some fields were near the document bounds and have been truncated
        public const int OCR_ERR_FIELDBOUNDS = -2113263845;    // One of the fields were out of the document bounds

        /// <summary>
        /// Equals the value of PXO_LanguageSize, the count of PXO_Language members before it, and
        /// the length of both language string arrays.
        /// </summary>
        public const int OCR_NUM_LANGUAGES = 37;

        public enum PXO_Language
        {
            PXO_English, PXO_French, PXO_German, PXO_Ukrainian, PXO_Russian,
            PXO_ChineseSimp, PXO_ChineseTrad, PXO_Swedish, PXO_Indonesian, PXO_Slovenian,
            PXO_Serbian, PXO_Tagalog, PXO_Turkish, PXO_Hungarian, PXO_Finnish, PXO_Italian,
            PXO_Dutch, PXO_Norwegian, PXO_Japanese, PXO_Vietnamese, PXO_Spanish,
            PXO_Slovakian, PXO_Korean, PXO_Greek, PXO_Portuguese, PXO_Bulgarian,
            PXO_Latvian, PXO_Lithuanian, PXO_Polish, PXO_Danish, PXO_Czech, PXO_Catalan,
            PXO_Romanian, PXO_Hindi, PXO_Thai, PXO_Hebrew, PXO_Arabic, PXO_LanguageSize
        };

        /// <summary>
        /// Both arrays follow PXO_Language order, so (int)lang indexes them directly. For example,
        /// PXO_German is 2, which gives "german" here and "deu" in OCR_LangArrayW.
        /// </summary>
        public static readonly String[] OCR_LangFullArrayW =
             {"english", "french", "german", "ukrainian", "russian", "chinese_simplified", "chinese_traditiona", "swedish", "indonesian", "slovenian", "serbian",
                                "tagalog", "turkish", "hungarian", "finnish", "italian", "dutch","norwegian", "japanese", "vietnamese", "spanish",
                                "slovakian", "korean", "greek", "portuguese", "bulgarian", "latvain", "lithuanian", "polish", "danish","czech", "catalan",
                                "romanian", "hindi", "thai", "hebrew", "arabic"};

        public static readonly String[] OCR_LangArrayW =
          {"eng", "fra", "deu", "ukr", "rus", "chi_sim", "chi_tra", "swe", "ind", "slv", "srp",
                                "tgl", "tur", "hun", "fin", "ita", "nld", "nor", "jpn", "vie", "spa",
                                "slk", "kor", "ell", "por", "bul", "lav", "lit", "pol", "dan", "ces", "cat",
                                "rom", "hin", "tha", "heb", "ara"};
    

        /// <summary>
        /// These enum values are 0 and 1, matching the uint Flags argument of OCR_GetField and
        /// OCR_GetFields.
        /// </summary>
        public enum PXO_FieldInputFlags
		{
            PXO_Origin_BottomLeft, PXO_Origin_TopLeft
		};


        public enum PXO_CallbackStage
		{
            PXOClb_Start = 1, PXOClb_Processing = 2, PXOClb_Finish = 3
		};

        /// <summary>
        /// These values are bits meant to be OR-ed into PXO_Options.ImageFlags. For example,
        /// Autorotate | EdgeRefine gives 3.
        /// </summary>
        public enum OCR_ImageProcessingFlags
		{
            OCR_Image_NoRotate = 0,
            OCR_Image_Autorotate = 1,
            OCR_Image_EdgeRefine = 2,
            OCR_Image_GaussianBlur = 4,
            OCR_Image_SuppressOutput= 8,
            /// <summary>
            /// 17 is 16 | 1, so this value also sets the OCR_Image_Autorotate bit.
            /// </summary>
            OCR_Image_FastAutorotate=17,
            OCR_Text_PlaceByLines =32
    };

      
        /// <summary>
        /// The values have gaps and are sent as raw ints inside PXO_Options, so members must keep
        /// their explicit numbers.
        /// </summary>
        public enum OCR_RegionMode
		{
            OCR_Auto = 1,
            OCR_SingleColumn = 4,
            OCR_VerticalText = 5,
            OCR_Block = 6,
            OCR_Line = 7,
            OCR_Word = 8,
            OCR_Symbol = 10,
            OCR_AutoRotateImageOnly = 999
    };


        /// <summary>
        /// Pack = 1 removes all padding, so field order and types must match the native struct byte
        /// for byte. Reordering or retyping a field shifts every field after it.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct PXO_InputField
		{
            public double left;
            public double bottom;// input field coordinates
            public double right; //  in PDF points
            public double top;
            public uint nPage;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string whitelist;//optional whitelist
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string blacklist;//optional blacklist
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string label;//optional label
        }


        /// <summary>
        /// Passed by ref to every OCR call. lang is sent as the enum's int, for example 0 for
        /// PXO_English.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct PXO_Options
		{
            public PXO_Language lang;
            public OCR_RegionMode RegionMode;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string whitelist;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string blacklist;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string DataPath;//data directory, nullptr for default
            public uint ImageFlags;//image processing parameters
            public int raster_dpi;//set from -1 to use input doc DPI
            public int reserved;
        }

  
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct OCR_Baseline
        {
            public int X1;
            public int X2;
            public int Y1;
            public int Y2;
            public int Height;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct RECT
		{
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Comes back from OCRp_Page or OCRp_Field and is handed unchanged to OCRp_RasterRectToPDF
        /// with a RECT from the same results.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct OCR_RasterPageSettings
        {
            public int imgDPI;
            public double scalefactor;
            public double pdfwidth, pdfheight;
            public int imgwidth, imgheight;
            public uint flags;
        };

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct OCR_SymbolBox
        {
            public RECT rcBound;
            public OCR_Baseline LineBaseline;
            public RECT rcLineBound;
            /// <summary>
            /// An inline two-character buffer inside the struct. It uses the struct's default ANSI
            /// character set, since no CharSet is set on this layout.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 2)]
            public string wcSymbol;
            public double nConfidence;
            /// <summary>
            /// With no MarshalAs, each bool is marshalled as a 4-byte Win32 BOOL, and that size is
            /// part of the packed layout.
            /// </summary>
            public bool isbold;
            public bool isitalic;
            public bool isunderlined;
            public bool isserif;
            public bool ismonospace;
            public bool issmallcaps;
            public short pointsize;
            public short fontid;
        };

      
        /// <summary>
        /// Matches the callback OCR_SetCallback expects. PXO_CallbackStage lists the values 1 to 3
        /// for start, processing and finish.
        /// </summary>
        public delegate bool PXO_CALLBACK_FUNC(int state, int level, ref int param);

        public static bool IS_DS_SUCCESSFUL(int x)
        {
            // Tests bit 31, the sign bit: OCR_OK and every positive warning count as success. For
            // example, OCR_WRN_NORESULTS returns true even though nothing was recognised.
            return (((x) & unchecked((int)0x80000000)) == 0);
        }

        public static bool IS_DS_FAILED(int x)
        {
            return (((x) & unchecked((int)0x80000000)) != 0);
        }
    }
}
