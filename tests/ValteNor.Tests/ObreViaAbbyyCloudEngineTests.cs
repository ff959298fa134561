using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ValteNor;
using Xunit;

namespace ValteNor.Tests
{
    public class ObreViaAbbyyCloudEngineTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { Directory.Delete(folder, true); }

        /// <summary>
        /// The words stand apart: the first at the left, the others from x = 800.
        /// </summary>
        private string MakeTextImage(string text)
        {
            string file = Path.Combine(folder, "scan.png");
            using (Bitmap page = new Bitmap(1400, 300))
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font("DejaVu Sans", 48))
            {
                g.Clear(Color.White);
                string[] words = text.Split(new[] { ' ' }, 2);
                g.DrawString(words[0], font, Brushes.Black, 40, 100);
                g.DrawString(words[1], font, Brushes.Black, 800, 100);
                page.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void Convert_WritesSearchablePdfIntoOutputFolder()
        {
            string output = Path.Combine(folder, "out");

            Assert.True(new ObreViaAbbyyCloudEngine().Convert("app", "secret", MakeTextImage("Invoice total paid"), output));

            string pdf = Path.Combine(output, "scan.pdf");
            Process text = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            string layer = text.StandardOutput.ReadToEnd();
            Assert.Contains("Invoice", layer);
            Assert.Contains("total paid", layer);
        }

        [Fact]
        public void ReadFields_WritesTheTextOfEachField()
        {
            string settings = Path.Combine(folder, "fields.xml");
            string output = Path.Combine(folder, "fields-out.xml");
            File.WriteAllText(settings, "<document><page><text id=\"words\" left=\"0\" top=\"60\" right=\"600\" bottom=\"240\" /></page></document>");

            Assert.True(new ObreViaAbbyyCloudEngine().ReadFields("app", "secret", MakeTextImage("Invoice total paid"), output, settings));

            Assert.Contains("Invoice", File.ReadAllText(output));
            Assert.DoesNotContain("paid", File.ReadAllText(output));
        }

        [Fact]
        public void EmptyParameter_ShowsMessageAndReturnsFalse()
        {
            bool shown = false;
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    shown = true;
                    form.Close();
                    break;
                }
            };
            closer.Start();

            bool result = new ObreViaAbbyyCloudEngine().Convert("app", "", "file.png", folder);
            closer.Stop();

            Assert.False(result);
            Assert.True(shown);
        }
    }
}
