using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// The shell stand-in gives no thumbnails and only a blank icon, so what shows is the provider's (ShellBrowser.SetThumbnailProvider).
    /// </summary>
    [Collection("WinForms")]
    public class ThumbnailTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

        public ThumbnailTests() => File.WriteAllText(file, "text");

        public void Dispose()
        {
            ShellBrowser.SetThumbnailProvider(null);
            File.Delete(file);
        }

        private static Image Red(string path, Size size)
        {
            var bitmap = new Bitmap(size.Width, size.Height);
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(Color.Red);
            return bitmap;
        }

        [Fact]
        public void TheProvider_MakesWhatTheShellDoesNot_AndThumbnailImageShowsIt()
        {
            var browser = new ShellBrowser { ObjectName = file };
            // no provider: the shell makes no thumbnail here, so the item's (blank) icon stands for it
            using (Bitmap icon = browser.GetThumbnailBitmap(new Size(32, 32)))
                Assert.Equal(new Size(32, 32), icon.Size);
            string asked = null;
            ShellBrowser.SetThumbnailProvider((path, size) => { asked = path + " " + size.Width; return Red(path, size); });
            using (Bitmap thumbnail = browser.GetThumbnailBitmap(new Size(32, 32)))
            {
                Assert.Equal(file + " 32", asked);
                Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(5, 5).ToArgb());
            }

            var form = new Form();
            var image = new ThumbnailImage { Dock = DockStyle.Fill };
            form.Controls.Add(image);
            image.BeginInit();
            image.EndInit();
            form.Show();
            try
            {
                int loaded = 0;
                image.ThumbnailLoaded += (s, e) => loaded++;
                image.Path = file;
                DateTime end = DateTime.Now.AddSeconds(20);
                while (loaded == 0 && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(5);
                }
                Assert.Equal(1, loaded);
                Assert.Equal(image.ClientSize, image.Image.Size);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)image.Image).GetPixel(5, 5).ToArgb());

                // a provider that makes nothing, and no icons asked for: the picture is cleared, the event still comes
                ShellBrowser.SetThumbnailProvider((path, size) => null);
                image.IconsAsThumnbnails = false;
                image.FullRefresh();
                end = DateTime.Now.AddSeconds(20);
                while (loaded == 1 && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(5);
                }
                Assert.Equal(2, loaded);
                Assert.Null(image.Image);
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}
