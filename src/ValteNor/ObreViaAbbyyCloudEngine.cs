/*
 * Runs ABBYY Cloud OCR jobs through the single ObreViaEngine field. Convert sends a file path to a
 * folder as searchable PDF output, and ReadFields hands a file, an XML file and an output file to
 * ProcessFields. Each public method first rejects empty arguments with a message box and false,
 * then calls Init with the credentials before processing.
 */
using System;
using System.Linq;
using Abbyy.CloudOcrSdk;
using System.Windows.Forms;
namespace ValteNor
{
    public class ObreViaAbbyyCloudEngine
    {
        public bool Convert(string MyApplicationID, string MyPassword, string MyFile, string OUPUTFOLDER)
        {
            // Only empty strings are rejected; a null argument is not equal to "" and goes on to
            // the engine calls.
            if (MyApplicationID == ""|| MyPassword == "" || MyFile == "" || OUPUTFOLDER == "")
            {
                MessageBox.Show("Parameters not complete!");
                return false;
            }

            MyEngine.Init(MyApplicationID, MyPassword);


            String language = RecognitionLanguage.English.ToString();
            OutputFormat outputFormat = OutputFormat.pdfSearchable;

            // outputFormat.ToString() gives "pdfSearchable", which buildSettings lowercases to
            // "pdfsearchable" and maps back to OutputFormat.pdfSearchable.
            ProcessingSettings settings = buildSettings(language, outputFormat.ToString());

            MyEngine.ProcessPath(MyFile, OUPUTFOLDER, settings, ProcessingModeEnum.MultiPage);

            // True means only that the arguments were non-empty and ProcessPath returned without
            // throwing.
            return true;
        }


        public bool ReadFields(string MyApplicationID, string MyPassword, string MyFile, string OUPUTFile, string XMLFile)
        {

            if (MyApplicationID == "" || MyPassword == "" || MyFile == "" || OUPUTFile == "" || XMLFile == "")
            {
                MessageBox.Show("Parameters not complete!");
                return false;
            }

            

            // Init runs on every call because MyEngine is shared by both methods. ProcessFields
            // takes the XML file second and the output file last.
            MyEngine.Init(MyApplicationID, MyPassword);

            // Extract the data from the XML file and save into XML file


            MyEngine.ProcessFields(MyFile, XMLFile, OUPUTFile);


   
            return true;
  
        }

        private static ProcessingSettings buildSettings(String language, String outputFormat)
        {
            // build default settings
            ProcessingSettings settings = new ProcessingSettings();
            // build language
            settings.SetLanguage(language);
            // build output format
            switch (outputFormat.ToLower())
            {
                case "txt": settings.SetOutputFormat(OutputFormat.txt); break;
                case "rtf": settings.SetOutputFormat(OutputFormat.rtf); break;
                case "docx": settings.SetOutputFormat(OutputFormat.docx); break;
                case "xlsx": settings.SetOutputFormat(OutputFormat.xlsx); break;
                case "pptx": settings.SetOutputFormat(OutputFormat.pptx); break;
                case "pdfsearchable": settings.SetOutputFormat(OutputFormat.pdfSearchable); break;
                case "pdftextandimages":settings.SetOutputFormat(OutputFormat.pdfTextAndImages); break;
                case "xml": settings.SetOutputFormat(OutputFormat.xml); break;
                // Matching ignores case, so "TXT" also selects txt; any unlisted name throws
                // before processing starts.
                default: throw new ArgumentException("Invalid output format");
            }

            return settings;
        }

        /// <summary>
        /// Created with each ObreViaAbbyyCloudEngine and reused by Convert and ReadFields.
        /// </summary>
        ObreViaEngine MyEngine = new ObreViaEngine();

    }
}
