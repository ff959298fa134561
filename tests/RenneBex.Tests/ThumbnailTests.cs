/*
 * Checks that the picture provider set with the static ShellBrowser.SetThumbnailProvider feeds
 * ShellBrowser.GetThumbnailBitmap, the ThumbnailImage control and a ShellListView in thumbnail
 * view. The provider is static, so each test installs its own and Dispose resets it to null before
 * deleting the text file made by the constructor. Red paints a solid red bitmap of the asked size,
 * so one pixel is enough to tell the provider's picture from an icon.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// A Guid in "N" format gives 32 hex digits without hyphens, so each test instance gets a
        /// file name of its own.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

        public ThumbnailTests() => File.WriteAllText(file, "text");

        public void Dispose()
        {
            ShellBrowser.SetThumbnailProvider(null);
            File.Delete(file);
        }

        /// <summary>
        /// The path is unused; the parameters match the provider's (path, size) shape, so Red can
        /// be returned straight from a provider.
        /// </summary>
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
            // The provider records the path and width it was asked for, so the next assertion
            // expects the file followed by " 32".
            ShellBrowser.SetThumbnailProvider((path, size) => { asked = path + " " + size.Width; return Red(path, size); });
            using (Bitmap thumbnail = browser.GetThumbnailBitmap(new Size(32, 32)))
            {
                Assert.Equal(file + " 32", asked);
                Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(5, 5).ToArgb());
            }

            var form = new Form();
            // made in code, never passed through the designer's BeginInit/EndInit
            var image = new ThumbnailImage { Dock = DockStyle.Fill };
            form.Controls.Add(image);
            form.Show();
            try
            {
                int loaded = 0;
                // Counts ThumbnailLoaded raises; exactly one is expected for the first path.
                image.ThumbnailLoaded += (s, e) => loaded++;
                image.Path = file;
                // Pumps messages with DoEvents and sleeps 5 ms between checks, for at most 20
                // seconds, until the first load arrives.
                DateTime end = DateTime.Now.AddSeconds(20);
                while (loaded == 0 && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(5);
                }
                Assert.Equal(1, loaded);
                // The picture is made at the control's client size, which Dock Fill ties to the
                // form.
                Assert.Equal(image.ClientSize, image.Image.Size);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)image.Image).GetPixel(5, 5).ToArgb());

                // a new size brings a new picture, and the one it replaces is released
                Image first = image.Image;
                // Widening the form by 40 changes the client size and starts a new load.
                form.Width += 40;
                Assert.True(TestFolder.Pump(() => image.Image != null && image.Image != first && loaded > 1));
                // A disposed System.Drawing Image throws ArgumentException on property access,
                // which shows the replaced picture was released.
                Assert.Throws<ArgumentException>(() => first.Width);

                // a provider that makes nothing, and no icons asked for: the picture is cleared and released, the event still comes
                Image second = image.Image;
                ShellBrowser.SetThumbnailProvider((path, size) => null);
                // Turns off the icon fallback, so a null from the provider leaves no picture at
                // all.
                image.IconsAsThumnbnails = false;
                loaded = 0;
                // Forces a reload at the same size, so the new provider is asked.
                image.FullRefresh();
                end = DateTime.Now.AddSeconds(20);
                while (loaded == 0 && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(5);
                }
                Assert.Equal(1, loaded);
                Assert.Null(image.Image);
                Assert.Throws<ArgumentException>(() => second.Width);

                // disposed, the control leaves its connector, which no longer hands it a selection
                var connector = new ShellControlConnector();
                // A control joined to a connector and then disposed; the call below must reach it
                // no more, and passes if nothing throws.
                var gone = new ThumbnailImage { ShellControlConnector = connector };
                gone.Dispose();
                connector.SelectedFileChanged(null, new ItemIdList(file));
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void ListInThumbnailsView_ShowsTheProvidersPictures_AndTheIconForOtherFiles()
        {
            string folder = TestFolder.Make();
            string picture = Path.Combine(folder, "red.png");
            using (Image red = Red(picture, new Size(64, 64)))
                red.Save(picture);
            // Only .png paths get a picture; a.txt in the test folder gets null and falls back to
            // its icon.
            ShellBrowser.SetThumbnailProvider((path, size) => path.EndsWith(".png") ? Red(path, size) : null);
            var form = new Form { Width = 600, Height = 400 };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellDragDrop = false };
            form.Controls.Add(list);
            form.Show();
            try
            {
                // The view is set before the path, so items load as thumbnails.
                list.ViewState = ViewState.Thumbnails;
                list.Path = folder;
                // Gives Color.Empty until the item exists and has an index inside LargeImageList,
                // otherwise the centre pixel of its image, which is disposed after reading.
                Color Center(string name)
                {
                    ListViewItem item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == name);
                    if (item == null || item.ImageIndex < 0 || list.LargeImageList == null || item.ImageIndex >= list.LargeImageList.Images.Count)
                        return Color.Empty;
                    using (var image = (Bitmap)list.LargeImageList.Images[item.ImageIndex])
                        return image.GetPixel(image.Width / 2, image.Height / 2);
                }
                Assert.True(TestFolder.Pump(() => Center("red.png").ToArgb() == Color.Red.ToArgb()));
                // The text file's image only has to appear and differ from red, since its icon's
                // colour is not fixed.
                Assert.True(TestFolder.Pump(() => Center("a.txt") != Color.Empty));
                Assert.NotEqual(Color.Red.ToArgb(), Center("a.txt").ToArgb());
            }
            finally
            {
                form.Dispose();
                Directory.Delete(folder, true);
            }
        }
    }
}
