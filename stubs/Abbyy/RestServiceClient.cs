// Stand-in for the ABBYY Cloud OCR SDK client (namespace Abbyy.CloudOcrSdk): only what
// src/ValteNor/ObreViaEngine.cs and ObreViaAbbyyCloudEngine.cs call. The cloud service is a server
// that can't be had here, so a task is recognised on this machine by the tesseract program
// (Debian's tesseract-ocr), PDF pages rasterised first by pdftoppm (Debian's poppler-utils).
// Tesseract can make txt and searchable PDF; the other output formats answer that they are not
// available here. The application id and password are kept and judged by nobody.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Abbyy.CloudOcrSdk
{
    public enum RecognitionLanguage { English, French, German, Dutch }

    public enum OutputFormat { txt, rtf, docx, xlsx, pptx, pdfSearchable, pdfTextAndImages, xml }

    public enum TaskStatus { Submitted, Completed, ProcessingFailed }

    public class ProcessingSettings
    {
        public string Language { get; private set; } = RecognitionLanguage.English.ToString();
        public OutputFormat OutputFormat { get; private set; } = OutputFormat.txt;

        public void SetLanguage(string language) { Language = language; }

        public void SetOutputFormat(OutputFormat format) { OutputFormat = format; }
    }

    public class Task
    {
        public string Id { get; internal set; }
        public TaskStatus Status { get; internal set; }
        public string Error { get; internal set; }
        internal List<string> Files = new List<string>();
        internal string Result;
    }

    public class RestServiceClient
    {
        private static readonly Dictionary<string, string> languages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", "eng" }, { "French", "fra" }, { "German", "deu" }, { "Dutch", "nld" }
        };

        private readonly Dictionary<string, Task> tasks = new Dictionary<string, Task>();
        private readonly string workFolder = Path.Combine(Path.GetTempPath(), "cloudocr-" + Guid.NewGuid().ToString("N"));

        public string ApplicationId { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Adds the file to the task with the given id, or to a new task when the id is null.
        /// </summary>
        public Task UploadAndAddFileToTask(string filePath, string taskId)
        {
            Task task;
            if (taskId == null || !tasks.TryGetValue(taskId, out task))
            {
                task = new Task { Id = Guid.NewGuid().ToString("N"), Status = TaskStatus.Submitted };
                tasks[task.Id] = task;
            }
            Directory.CreateDirectory(workFolder);
            string copy = Path.Combine(workFolder, task.Id + "-" + task.Files.Count + Path.GetExtension(filePath));
            File.Copy(filePath, copy);
            task.Files.Add(copy);
            return task;
        }

        /// <summary>
        /// Recognises every file of the task as one document in the asked output format.
        /// </summary>
        public Task StartProcessingTask(string taskId, ProcessingSettings settings)
        {
            Task task = tasks[taskId];
            string extension;
            if (settings.OutputFormat == OutputFormat.txt)
                extension = "txt";
            else if (settings.OutputFormat == OutputFormat.pdfSearchable || settings.OutputFormat == OutputFormat.pdfTextAndImages)
                extension = "pdf";
            else
                return Fail(task, "Output format " + settings.OutputFormat + " is not available here");

            List<string> images = task.Files.SelectMany(Rasterise).ToList();
            string list = Path.Combine(workFolder, task.Id + ".list");
            File.WriteAllLines(list, images);
            string resultBase = Path.Combine(workFolder, task.Id + "-result");
            string error = Tesseract(list, resultBase, LanguageCode(settings.Language), extension);
            if (error != null)
                return Fail(task, error);
            task.Result = resultBase + "." + extension;
            task.Status = TaskStatus.Completed;
            return task;
        }

        /// <summary>
        /// Recognises each field of the settings XML (an element with left, top, right and bottom
        /// attributes, in pixels of the image) and keeps an XML with one field element per field.
        /// </summary>
        public Task ProcessFields(string filePath, string settingsPath)
        {
            Task task = UploadAndAddFileToTask(filePath, null);
            XElement result = new XElement("document");
            using (Bitmap page = new Bitmap(Rasterise(task.Files[0]).First()))
            {
                foreach (XElement field in XDocument.Load(settingsPath).Descendants().Where(e => e.Attribute("left") != null))
                {
                    Rectangle zone = Rectangle.FromLTRB((int)field.Attribute("left"), (int)field.Attribute("top"), (int)field.Attribute("right"), (int)field.Attribute("bottom"));
                    string zoneFile = Path.Combine(workFolder, task.Id + "-field.png");
                    using (Bitmap crop = page.Clone(Rectangle.Intersect(zone, new Rectangle(Point.Empty, page.Size)), page.PixelFormat))
                        crop.Save(zoneFile, System.Drawing.Imaging.ImageFormat.Png);
                    string language = (string)field.Element(field.Name.Namespace + "language") ?? RecognitionLanguage.English.ToString();
                    string error = Tesseract(zoneFile, zoneFile, LanguageCode(language), "txt");
                    if (error != null)
                        return Fail(task, error);
                    result.Add(new XElement("field", new XAttribute("id", (string)field.Attribute("id") ?? ""),
                        new XElement("value", File.ReadAllText(zoneFile + ".txt").Trim())));
                }
            }
            task.Result = Path.Combine(workFolder, task.Id + "-fields.xml");
            result.Save(task.Result);
            task.Status = TaskStatus.Completed;
            return task;
        }

        public Task GetTaskStatus(string taskId)
        {
            return tasks[taskId];
        }

        public void DownloadResult(Task task, string outputFile)
        {
            File.Copy(task.Result, outputFile, true);
        }

        private static string LanguageCode(string language)
        {
            string code;
            return languages.TryGetValue(language, out code) ? code : "eng";
        }

        private static Task Fail(Task task, string error)
        {
            task.Status = TaskStatus.ProcessingFailed;
            task.Error = error;
            return task;
        }

        /// <summary>
        /// A PDF becomes one PNG a page at 300 dpi; an image file stays as it is.
        /// </summary>
        private IEnumerable<string> Rasterise(string file)
        {
            if (!file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                return new[] { file };
            string prefix = Path.Combine(workFolder, Path.GetFileNameWithoutExtension(file) + "-page");
            Run("pdftoppm", "-r 300 -png \"" + file + "\" \"" + prefix + "\"");
            return Directory.GetFiles(workFolder, Path.GetFileName(prefix) + "*.png").OrderBy(p => p);
        }

        private static string Tesseract(string input, string outputBase, string language, string config)
        {
            return Run("tesseract", "\"" + input + "\" \"" + outputBase + "\" -l " + language + " " + config);
        }

        /// <summary>
        /// Returns null on success, else what the program wrote to its error output.
        /// </summary>
        private static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 ? null : error;
            }
        }
    }
}
