/*
 * Drives a ShellListView hosted in a shown Form against a temporary folder that TestFolder.Make
 * creates for each test and Dispose deletes. After setting Path, each test waits with
 * TestFolder.Pump until a condition holds, because the list is not filled, nor its details drawn,
 * the moment the property returns. The first test follows one list through columns, sorting, the
 * parent-folder item, navigation and a missing path, and checks the running counts of its
 * Populated and PathChanged events. The second simulates mouse clicks on Mono's header control to
 * reach the column menu.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so two tests never show forms at
    /// the same time.
    /// </summary>
    [Collection("WinForms")]
    public class ShellListViewTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh folder.
        /// </summary>
        private readonly string folder = TestFolder.Make();

        /// <summary>
        /// The recursive delete also removes the subfolders and files inside.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Joins names under the test folder, e.g. In("sub1") gives folder/sub1.
        /// </summary>
        private string In(params string[] names) => Path.Combine(new[] { folder }.Concat(names).ToArray());

        /// <summary>
        /// Calls the protected handlers directly, so keys and double-clicks need no real input.
        /// </summary>
        private class KeyedListView : ShellListView
        {
            public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
            public void DoubleClickSelected() => OnDoubleClick(EventArgs.Empty);
        }

        /// <summary>
        /// Item texts in their current display order, which the sort and navigation checks compare.
        /// </summary>
        private static string[] Texts(ListView list) => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        [Fact]
        public void List_ShowsDetails_Sorts_GoesInAndUp_ShowsTheParentItem_AndRaisesItsEvents()
        {
            var form = new Form();
            var list = new KeyedListView { Dock = DockStyle.Fill, ShellDragDrop = false };
            form.Controls.Add(list);
            form.Show();
            try
            {
                int populated = 0, pathChanged = 0;
                list.Populated += (s, e) => populated++;
                list.PathChanged += (s, e) => pathChanged++;
                list.Path = folder;
                Assert.True(TestFolder.Pump(() => list.Items.Count == 6));
                Assert.Equal(1, populated);
                Assert.Equal(1, pathChanged);
                Assert.Equal(new[] { "Name", "Size", "Type", "Date modified" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                Assert.Equal(new[] { ".hidden", "sub1", "sub2", "a.txt", "b.log", "link.txt" }, Texts(list));
                ListViewItem Item(string name) => list.Items.Cast<ListViewItem>().First(i => i.Text == name);
                // the details are filled in when an item is drawn
                Assert.True(TestFolder.Pump(() => list.Items.Cast<ListViewItem>().All(i => i.SubItems.Count == 4)));
                string Row(string name) => string.Join("|", Item(name).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                // A file row holds name, size in KB, type and the write time to the minute.
                Assert.Equal("b.log|3 KB|LOG File|" + File.GetLastWriteTime(In("b.log")).ToString("yyyy-MM-dd HH:mm"), Row("b.log"));
                // A folder row leaves the size empty.
                Assert.Equal("sub1||File folder|" + Directory.GetLastWriteTime(In("sub1")).ToString("yyyy-MM-dd HH:mm"), Row("sub1"));

                // a column is sorted ascending on the first choice and descending on the second; folders come first
                list.SortColumn = 1;
                // Sorting by Size ascending puts the largest file, b.log, last.
                Assert.Equal("b.log", Texts(list).Last());
                list.SortColumn = 1;
                // Choosing the same column again flips the order.
                Assert.Equal(SortOrder.Descending, list.Sorting);
                Assert.Equal("b.log", Texts(list).First());
                // Goes back to the Name column, so the later name checks see the usual order.
                list.SortColumn = 0;

                list.ShowParentFolder = true;
                // The parent item is inserted at index 0, raising the count from 6 to 7.
                Assert.IsType<ShellListParentFolderItem>(list.Items[0]);
                Assert.Equal(7, list.Items.Count);
                list.ShowParentFolder = false;
                Assert.Equal(6, list.Items.Count);

                // Enter and a double-click go into the selected folder, Backspace and GoUp go up again
                Item("sub1").Selected = true;
                list.Key(Keys.Return);
                Assert.Equal(new[] { "inner" }, Texts(list));
                Assert.True(PathCollection.SamePath(In("sub1"), list.Path));
                Assert.Equal(2, pathChanged);
                list.Key(Keys.Back);
                Assert.True(PathCollection.SamePath(folder, list.Path));
                // After going up, the folder that was just left is selected again.
                Assert.Equal(new[] { "sub1" }, list.SelectedItems.Cast<ListViewItem>().Select(i => i.Text));
                list.SelectedItems.Clear();
                Item("sub2").Selected = true;
                list.DoubleClickSelected();
                Assert.True(PathCollection.SamePath(In("sub2"), list.Path));
                Assert.Empty(list.Items);
                Assert.True(list.GoUp());
                Assert.True(PathCollection.SamePath(folder, list.Path));
                // The path changed four times after the first: into sub1, up, into sub2, up, so 1
                // + 4 = 5.
                Assert.Equal(5, pathChanged);
                // Populated also fired for the two ShowParentFolder changes, so 1 + 2 + 4 = 7.
                Assert.Equal(7, populated);

                // with error messages off a folder that does not exist is ignored: the list stays where it is,
                // reports its (unchanged) path and fills again
                list.ShowErrorMessages = false;
                list.Path = In("missing");
                Assert.True(PathCollection.SamePath(folder, list.Path));
                Assert.Equal(6, list.Items.Count);
                // The rejected path still raises PathChanged once and refills the list, so both
                // counts rise by one.
                Assert.Equal(6, pathChanged);
                Assert.Equal(8, populated);

                // small icons are shown as small icons
                list.View = View.SmallIcon;
                Assert.Equal(View.SmallIcon, list.View);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void RightClickOnTheHeader_OpensTheColumnMenu_WhichHidesAndShowsAColumn_AndDoesNotSort()
        {
            var form = new Form { Width = 600, Height = 400 };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellDragDrop = false };
            form.Controls.Add(list);
            form.Show();
            try
            {
                list.Path = folder;
                Assert.True(TestFolder.Pump(() => list.Items.Count == 6));
                string[] Columns() => list.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray();
                // Mono's header control, clicked where the pointer is
                var header = (Control)typeof(ListView).GetField("header_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
                void Click(MouseButtons button, Point at)
                {
                    // The pointer is moved first so its position matches the coordinates in the
                    // event.
                    Cursor.Position = header.PointToScreen(at);
                    // OnMouseDown and OnMouseUp are protected on Control, so they are invoked by
                    // reflection, in press-then-release order.
                    foreach (string name in new[] { "OnMouseDown", "OnMouseUp" })
                        typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(header, new object[] { new MouseEventArgs(button, 1, at.X, at.Y, 0) });
                }
                // Kept to prove that a right-click leaves the order alone.
                string[] order = Texts(list);

                // a right-click on the Name column opens the menu and leaves the sort as it was
                Click(MouseButtons.Right, new Point(10, 5));
                Assert.True(TestFolder.Pump(() => list.HeaderMenuStrip.Visible));
                Assert.Equal(order, Texts(list));
                // The menu holds one item per column, in column order.
                Assert.Equal(Columns(), list.HeaderMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                list.HeaderMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Size").PerformClick();
                Assert.Equal(new[] { "Name", "Type", "Date modified" }, Columns());
                list.HeaderMenuStrip.Close();

                // With Size hidden the columns have moved, and a right-click at another point
                // still opens the menu, where Size can be shown again.
                Click(MouseButtons.Right, new Point(200, 5));
                Assert.True(TestFolder.Pump(() => list.HeaderMenuStrip.Visible));
                list.HeaderMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Size").PerformClick();
                Assert.Contains("Size", Columns());
                list.HeaderMenuStrip.Close();

                // a left click on it still sorts (descending now)
                Click(MouseButtons.Left, new Point(10, 5));
                // The list was already sorted by Name, so this left click reverses the order.
                Assert.NotEqual(order, Texts(list));
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}
