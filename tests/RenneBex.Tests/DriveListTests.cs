/*
 * Tests a drive list control hosted on a form that is made and shown for each test and disposed
 * after it. One test checks a root drive item's total, free and percent against DriveInfo, then
 * checks what a refresh and an added item put into the list's four columns. The other test draws
 * the percent column's sub-item into a bitmap through a subclass that exposes OnDrawSubItem. It
 * then reads one pixel to see which bar colour the warn and error levels select.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    [Collection("WinForms")]
    public class DriveListTests : IDisposable
    {
        /// <summary>
        /// Subclass that lets the test call the protected OnDrawSubItem directly, with a Graphics
        /// of its own choosing.
        /// </summary>
        private class DrawnDriveList : DriveList
        {
            public void Draw(DrawListViewSubItemEventArgs e) => OnDrawSubItem(e);
        }

        private readonly Form form = new Form { Width = 800 };
        private readonly DrawnDriveList list = new DrawnDriveList { Dock = DockStyle.Fill };

        public DriveListTests()
        {
            form.Controls.Add(list);
            form.Show();
            // Lets the shown form lay out the list before any test reads sub-item bounds.
            Application.DoEvents();
        }

        public void Dispose() => form.Dispose();

        [Fact]
        public void DriveListItem_ForRoot_GivesTotalFreeAndPercent_AndTheListAdmitsNoDriveHere()
        {
            var item = new DriveListItem("/");
            var drive = new DriveInfo("/");
            Assert.Equal(drive.TotalSize, item.TotalBytes);
            // Free space can change between the two reads, so the test allows 64 MiB either way
            // (64L << 20 = 67,108,864 bytes).
            Assert.InRange(item.AvailableBytes, drive.AvailableFreeSpace - (64L << 20), drive.AvailableFreeSpace + (64L << 20));
            // Compared to six decimals: for example, 25 GiB free of 100 GiB must give 25.0.
            Assert.Equal(100.0 * item.AvailableBytes / item.TotalBytes, item.AvailablePercent, 6);

            // the refresh lists only "X:\" drives, which Linux has none of
            list.FullRefresh();
            Assert.Empty(list.Items);
            Assert.Equal(4, list.Columns.Count);

            DriveListItem added = list.Add("/");
            // Sub-item 3 holds the percent with one decimal in the current culture: 37.25 becomes
            // "37.3%" where the decimal mark is a point.
            Assert.Equal(string.Format(CultureInfo.CurrentCulture, "{0:0.0}%", added.AvailablePercent), added.SubItems[3].Text);
            Assert.EndsWith("B", added.SubItems[1].Text);
        }

        [Fact]
        public void PercentBar_TakesItsColourFromWarnAndErrorLevels()
        {
            DriveListItem item = list.Add("/");
            Application.DoEvents();
            Rectangle r = item.SubItems[3].Bounds;
            // Sets both levels, draws into a bitmap 4 px larger than the sub-item's far corner,
            // and samples 3 px in from its left edge at half height.
            Color Bar(int error, int warn)
            {
                list.ErrorLevelPercent = error;
                list.WarnLevelPercent = warn;
                using (var bitmap = new Bitmap(r.Right + 4, r.Bottom + 4))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    list.Draw(new DrawListViewSubItemEventArgs(g, r, item, item.SubItems[3], 0, 3, list.Columns[3], ListViewItemStates.Default));
                    return bitmap.GetPixel(r.Left + 3, r.Top + r.Height / 2);
                }
            }

            // The percent must lie strictly between 1 and 100 so the bar covers the sampled pixel
            // and levels of 0 and 101 fall on either side of it.
            Assert.True(item.AvailablePercent > 1 && item.AvailablePercent < 100);
            // With both levels at 0 the plain colour is expected, with warn at 101 the warning
            // colour, and with both at 101 the error colour.
            Assert.Equal(list.PercentBarColor.ToArgb(), Bar(0, 0).ToArgb());
            Assert.Equal(list.PercentBarWarningColor.ToArgb(), Bar(0, 101).ToArgb());
            Assert.Equal(list.PercentBarErrorColor.ToArgb(), Bar(101, 101).ToArgb());
        }
    }
}
