using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Abbyy.CloudOcrSdk;

namespace ValteNor
{
    /// <summary>
    /// MultiPage sends every file of a folder as one task and one result; SinglePage gives each file
    /// its own task and result.
    /// </summary>
    public enum ProcessingModeEnum
    {
        SinglePage,
        MultiPage
    }

    /// <summary>
    /// Drives the cloud OCR client: upload, wait for the task, download the result into the output.
    /// </summary>
    public class ObreViaEngine
    {
        private RestServiceClient restClient;

        public void Init(string applicationId, string password)
        {
            restClient = new RestServiceClient();
            restClient.ApplicationId = applicationId;
            restClient.Password = password;
        }

        /// <summary>
        /// Recognises a file, or the files of a folder, and writes each result into outputFolder
        /// under the source name with the extension of the output format.
        /// </summary>
        public void ProcessPath(string sourcePath, string outputFolder, ProcessingSettings settings, ProcessingModeEnum mode)
        {
            List<string> files = Directory.Exists(sourcePath) ? Directory.GetFiles(sourcePath).OrderBy(f => f).ToList() : new List<string> { sourcePath };
            Directory.CreateDirectory(outputFolder);
            string extension = settings.OutputFormat == OutputFormat.pdfSearchable || settings.OutputFormat == OutputFormat.pdfTextAndImages ? ".pdf" : "." + settings.OutputFormat;

            IEnumerable<List<string>> batches = mode == ProcessingModeEnum.MultiPage ? new[] { files } : files.Select(f => new List<string> { f });
            foreach (List<string> batch in batches)
            {
                Task task = null;
                foreach (string file in batch)
                {
                    task = restClient.UploadAndAddFileToTask(file, task == null ? null : task.Id);
                }
                task = WaitForTask(restClient.StartProcessingTask(task.Id, settings));
                restClient.DownloadResult(task, Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(batch[0]) + extension));
            }
        }

        /// <summary>
        /// Reads the fields that the XML settings file describes and writes them as XML to outputFile.
        /// </summary>
        public void ProcessFields(string sourceFile, string xmlSettingsFile, string outputFile)
        {
            Task task = WaitForTask(restClient.ProcessFields(sourceFile, xmlSettingsFile));
            restClient.DownloadResult(task, outputFile);
        }

        private Task WaitForTask(Task task)
        {
            while (task.Status == TaskStatus.Submitted)
            {
                Thread.Sleep(500);
                task = restClient.GetTaskStatus(task.Id);
            }
            if (task.Status != TaskStatus.Completed)
            {
                throw new Exception("Processing failed: " + task.Error);
            }
            return task;
        }
    }
}
