/*
 * Both methods run the same sequence on an OCR engine handle: initialise it with the key and
 * developer code, load the input file, then fill a PXO_Options struct. That struct gets empty
 * blacklist and whitelist, 300 dpi rasterising, image flags 1, the data path, a language chosen
 * from a name, automatic region mode and a zero reserved field. OcrFile then makes the document
 * searchable and saves it to a new file. OcrZone reads the text inside one rectangle on one page.
 * The handle is deleted before each method returns.
 */
using System;


namespace ValteNor
{
    public class ObreViaOCR
    {
        /// <summary>
        /// Returns the engine's result code. A negative code skips the save, so no output file is
        /// written. A zero or positive code saves to lsOutputFile and is then returned.
        /// </summary>
        public int OcrFile(string TrackerSDK_Key, string TrackerSDK_DevCode, string lsInputFile, string lsOutputFile,string DataPath,string Language)
        {
            IntPtr hEngine;
            ObreViaOCREngine.OCR_Init(out hEngine,TrackerSDK_Key,TrackerSDK_DevCode);
            
            ObreViaOCREngine.OCR_LoadW(hEngine, lsInputFile);

            ObreViaOCREngine.PXO_Options options;
           options.blacklist = "";
           options.whitelist ="";
           options.raster_dpi=300;

           uint ImageFlags = 1;
           options.ImageFlags = ImageFlags;
           options.DataPath=DataPath;
           // The name is upper-cased first, so "dutch", "Dutch" and "NEDERLANDS" all select Dutch;
           // any name not listed, such as "Spanish", falls back to English.
           switch(Language.ToUpper())
           {
               case "NEDERLANDS":
               case "DUTCH":
                   options.lang = ObreViaOCREngine.PXO_Language.PXO_Dutch;
                   break;
               case "DUITS":
                case "GERMAN":
                   options.lang = ObreViaOCREngine.PXO_Language.PXO_German;
                   break;
               case "FRANS":
               case "FRENCH":
                   options.lang = ObreViaOCREngine.PXO_Language.PXO_French;
                   break;
               default:
                   options.lang = ObreViaOCREngine.PXO_Language.PXO_English;
                   break;
           }
           options.RegionMode = ObreViaOCREngine.OCR_RegionMode.OCR_Auto;
           options.reserved = 0;

           int result =ObreViaOCREngine.OCR_MakeSearchable_NoRef(hEngine, options);

           // The handle is deleted on this early return as well, so the failure path also releases
           // the engine.
           if (result < 0)
           {
               ObreViaOCREngine.OCR_Delete(out hEngine);
               return result;
           }

           ObreViaOCREngine.OCR_SaveW(hEngine, lsOutputFile);
           ObreViaOCREngine.OCR_Delete(out hEngine);

            return result;
        }

        /// <summary>
        /// Returns the text the engine recognises inside the given rectangle on the given page,
        /// using the same option setup as OcrFile.
        /// </summary>
        public string OcrZone(string TrackerSDK_Key, string TrackerSDK_DevCode, string lsInputFile, int liTop, int liBottom, int liLeft, int liRight, int liPage, string DataPath, string Language)
        {
            string result = "";

            IntPtr hEngine;
            ObreViaOCREngine.OCR_Init(out hEngine, TrackerSDK_Key, TrackerSDK_DevCode);

            ObreViaOCREngine.OCR_LoadW(hEngine, lsInputFile);

            ObreViaOCREngine.PXO_Options options;
            options.blacklist = "";
            options.whitelist = "";
            options.raster_dpi = 300;

            uint ImageFlags = 1;
            options.ImageFlags = ImageFlags;
            options.DataPath = DataPath;
            switch (Language.ToUpper())
            {
                case "NEDERLANDS":
                case "DUTCH":
                    options.lang = ObreViaOCREngine.PXO_Language.PXO_Dutch;
                    break;
                case "DUITS":
                case "GERMAN":
                    options.lang = ObreViaOCREngine.PXO_Language.PXO_German;
                    break;
                case "FRANS":
                case "FRENCH":
                    options.lang = ObreViaOCREngine.PXO_Language.PXO_French;
                    break;
                default:
                    options.lang = ObreViaOCREngine.PXO_Language.PXO_English;
                    break;
            }
            options.RegionMode = ObreViaOCREngine.OCR_RegionMode.OCR_Auto;
            options.reserved = 0;

            ObreViaOCREngine.PXO_InputField InputField;
            InputField = new ObreViaOCREngine.PXO_InputField();
            InputField.top = liTop;
            InputField.bottom = liBottom;
            InputField.left = liLeft;
            InputField.right = liRight;
            // Turns the page number passed in into nPage by subtracting one, so page 1 becomes 0.
            InputField.nPage = (uint)(liPage-1);

            result = ObreViaOCREngine.OCR_GetTextOnZone(hEngine, options, InputField);
            ObreViaOCREngine.OCR_Delete(out hEngine);

            return result;
        }

    }
    
  
}
