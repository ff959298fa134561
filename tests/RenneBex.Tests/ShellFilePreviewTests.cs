using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// The shell stand-in gives no thumbnails and Mono's registry names no preview handlers, so an image
    /// shows through ImagePreviewHandler with the picture of the provider set with ShellBrowser.SetThumbnailProvider.
    /// </summary>
    [Collection("WinForms")]
    public class ShellFilePreviewTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Form form = new Form();
        private readonly ShellFilePreview preview = new ShellFilePreview { Dock = DockStyle.Fill };
        private readonly List<string> events = new List<string>();

        // Mono's File.Move links and unlinks; a rename is one rename(2), as a user's mv
        [DllImport("libc")]
        private static extern int rename(string oldPath, string newPath);

        public ShellFilePreviewTests()
        {
            Directory.CreateDirectory(folder);
            using (var bitmap = new Bitmap(40, 30))
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.Blue);
                bitmap.Save(In("a.png"), ImageFormat.Png);
                bitmap.Save(In("b.jpg"), ImageFormat.Jpeg);
            }
            File.WriteAllText(In("c.txt"), "text");
            File.WriteAllText(In("d.pdf"), "%PDF-1.4");
            ShellBrowser.SetThumbnailProvider((path, size) =>
            {
                try { using (var image = Image.FromFile(path)) return new Bitmap(image, size); }
                catch (OutOfMemoryException) { return null; }
            });
            form.Controls.Add(preview);
            form.Show();
            preview.LoadPreview += (s, e) => events.Add("LoadPreview " + Path.GetFileName(e.Path) + " " + e.LoadThumbnail + " " + e.PreviewHandlerGuid);
            preview.AfterPreviewLoaded += (s, e) => events.Add("AfterPreviewLoaded");
        }

        public void Dispose()
        {
            form.Dispose();
            ShellBrowser.SetThumbnailProvider(null);
            Directory.Delete(folder, true);
        }

        private string In(string name) => Path.Combine(folder, name);


        private ThumbnailImage Thumbnail => preview.Controls.OfType<ThumbnailImage>().SingleOrDefault();

        private class OwnHandler : IShellPreviewHandler
        {
            public readonly List<string> Calls = new List<string>();
            public bool Load(ShellFilePreview p_Parent, string p_Path, ItemIdList p_AbsolutePidl) { Calls.Add("Load " + Path.GetFileName(p_Path)); return true; }
            public void Unload() => Calls.Add("Unload");
            public void Show() => Calls.Add("Show");
            public void Resize() { }
        }

        [Fact]
        public void PngAndJpeg_ShowThroughImagePreviewHandler_AndAfterPreviewLoadedIsRaised()
        {
            foreach (string name in new[] { "a.png", "b.jpg" })
            {
                events.Clear();
                preview.Path = In(name);
                // the picture is still there after ThumbnailLoaded
                Assert.True(TestFolder.Pump(() => Thumbnail?.Image != null), name);
                Assert.True(Thumbnail.Visible);
                Color middle = ((Bitmap)Thumbnail.Image).GetPixel(Thumbnail.Image.Width / 2, Thumbnail.Image.Height / 2);
                Assert.True(middle.B > 240 && middle.R < 16 && middle.G < 16, name + " " + middle);
                // the thumbnail is the default: no registered handler is found
                Assert.Equal(new[] { "LoadPreview " + name + " True ", "AfterPreviewLoaded" }, events);
            }
            // the shown file renamed: the preview goes with it
            Assert.Equal(0, rename(In("b.jpg"), In("e.jpg")));
            Assert.True(TestFolder.Pump(() => preview.Path == In("e.jpg")), preview.Path);
        }

        [Fact]
        public void LoadPreview_TakesTheCallersHandler_OrAThumbnailInsteadOfAHandlerClass()
        {
            var own = new OwnHandler();
            bool useOwn = true;
            preview.LoadPreview += (s, e) =>
            {
                if (useOwn)
                    e.CustomPreviewHandler = own;
                else
                {
                    // asking for a thumbnail sets a handler class aside
                    e.PreviewHandlerGuid = ShellFilePreview.PdfPreviewHandler;
                    e.LoadThumbnail = true;
                }
            };
            preview.Path = In("c.txt");
            preview.Path = In("a.png");
            Assert.Equal(new[] { "Load c.txt", "Show", "Unload", "Load a.png", "Show" }, own.Calls);
            Assert.Null(Thumbnail);

            useOwn = false;
            preview.Path = In("b.jpg");
            Assert.Equal("Unload", own.Calls.Last());
            Assert.True(TestFolder.Pump(() => Thumbnail?.Image != null));
        }

        [Fact]
        public void WithoutHandlerOrThumbnail_NothingShows()
        {
            // no picture for a text file: the thumbnail stays hidden, the handler still reports it loaded
            preview.Path = In("c.txt");
            Assert.True(TestFolder.Pump(() => !Thumbnail.Visible));
            Assert.Null(Thumbnail.Image);
            Assert.Equal(new[] { "LoadPreview c.txt True ", "AfterPreviewLoaded" }, events);

            Assert.Throws<FileNotFoundException>(() => preview.Path = In("missing.png"));
            events.Clear();
            preview.Path = folder;
            Assert.Empty(preview.Controls);
            Assert.Empty(events);

            // a handler class that cannot be made, with no thumbnail wanted: the PDF fallback needs a
            // 32-bit process and Acrobat, so nothing shows and nothing reports loaded
            preview.LoadPreview += (s, e) => { e.LoadThumbnail = false; e.PreviewHandlerGuid = ShellFilePreview.PdfPreviewHandler; };
            preview.Path = In("d.pdf");
            DateTime settled = DateTime.Now.AddMilliseconds(300);
            TestFolder.Pump(() => DateTime.Now > settled);
            Assert.Empty(preview.Controls);
            Assert.Equal(new[] { "LoadPreview d.pdf True " }, events);
        }
    }
}
