using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    [Collection("WinForms")]
    public class CheckboxSelectionTests : IDisposable
    {
        private readonly string folder = TestFolder.Make();

        public CheckboxSelectionTests()
        {
            // sub1 and sub1/inner are not made here, so TestFolder.Make must provide them; these
            // two sizes give the 1200-byte totals below.
            File.WriteAllBytes(In("sub1", "c.bin"), new byte[1000]);
            File.WriteAllBytes(In("sub1", "inner", "d.bin"), new byte[200]);
        }

        public void Dispose() => Directory.Delete(folder, true);

        private string In(params string[] names) => Path.Combine(new[] { folder }.Concat(names).ToArray());

        private class KeyedTree : ShellTreeView
        {
            /// <summary>
            /// Calling the protected handlers sends the key or click straight to the control
            /// without a real input event; the tree gets only a mouse up, the list a down followed
            /// by an up.
            /// </summary>
            public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
            public void LeftClickAt(int x, int y) => OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        private class KeyedList : ShellListView
        {
            public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
            public void LeftClickAt(int x, int y)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }
        }

        /// <summary>
        /// Size, FileCount and FolderCount in one string, so a failed assert shows all three.
        /// </summary>
        private static string Totals(PathSelectionList selection) => selection.Size + "/" + selection.FileCount + "/" + selection.FolderCount;

        [Fact]
        public void TickingAFolderSelectsWhatIsUnderIt_UntickingAFileGraysTheFolder_AndTheSelectionIsCounted()
        {
            var form = new Form { Width = 900, Height = 600 };
            var connector = new ShellControlConnector();
            // rooted at the test folder: see ShellTreeViewTests
            var tree = new KeyedTree { Dock = DockStyle.Left, ShellDragDrop = false, RootedAtFileSystemFolder = folder };
            var list = new KeyedList { Dock = DockStyle.Fill, ShellDragDrop = false };
            form.Controls.AddRange(new Control[] { list, tree });
            // Both views share one connector, so a tick in either lands in the same selection and
            // shows in the other view.
            tree.ShellControlConnector = list.ShellControlConnector = connector;
            tree.CheckBoxes = list.CheckBoxes = true;
            form.Show();
            try
            {
                PathSelectionList selection = connector.SelectionList;
                var root = (ShellTreeNode)tree.Nodes[0];
                root.Expand();
                ShellTreeNode sub1 = root.Nodes.Cast<ShellTreeNode>().First(n => n.Text == "sub1");
                // None stands for an item the list does not show yet, so a condition on its state
                // stays false until the item appears.
                CheckState Item(string name) => list.Items.Cast<ShellListBaseItem>().FirstOrDefault(i => i.Text == name)?.CheckState ?? CheckState.None;
                // the root, made before the tree had a handle, has its box too
                Assert.True(TestFolder.Pump(() => root.CheckState == CheckState.UnChecked));

                // Space on the selected node ticks sub1; the list, which the connector moved there, shows all in it ticked
                tree.SelectedNode = sub1;
                // The list follows the tree's selected node; its two items in sub1 are inner and
                // c.bin.
                Assert.True(TestFolder.Pump(() => PathCollection.SamePath(In("sub1"), list.Path) && list.Items.Count == 2));
                tree.Key(Keys.Space);
                Assert.Equal(new[] { In("sub1", "*") }, selection.Cast<string>());
                Assert.True(TestFolder.Pump(() => sub1.CheckState == CheckState.Checked && root.CheckState == CheckState.Grayed
                    && Item("inner") == CheckState.Checked && Item("c.bin") == CheckState.Checked));
                Assert.Equal(CheckState.Checked, selection.IsPathSelected(In("sub1", "inner", "d.bin")));
                Assert.True(TestFolder.Pump(() => Totals(selection) == "1200/2/2"), Totals(selection));

                // Space on the focused item unticks c.bin: sub1 is split into the rest of it and shows Grayed
                list.FocusedItem = list.Items.Cast<ListViewItem>().First(i => i.Text == "c.bin");
                list.Key(Keys.Space);
                Assert.Equal(new[] { In("sub1", "inner", "*") }, selection.Cast<string>());
                Assert.True(TestFolder.Pump(() => sub1.CheckState == CheckState.Grayed && Item("c.bin") == CheckState.UnChecked
                    && Item("inner") == CheckState.Checked));
                // 200/1/1: only d.bin and the folder inner remain.
                Assert.True(TestFolder.Pump(() => Totals(selection) == "200/1/1"), Totals(selection));
                list.Path = folder;
                // Seen from the parent folder, sub1 is partly ticked and sub2 untouched.
                Assert.True(TestFolder.Pump(() => Item("sub1") == CheckState.Grayed && Item("sub2") == CheckState.UnChecked));

                // a left click on sub2's check box, just left of its label, ticks it
                ShellTreeNode sub2 = root.Nodes.Cast<ShellTreeNode>().First(n => n.Text == "sub2");
                // The x aims at the middle of the state image left of the node's label, 2 pixels
                // further left; with 16-pixel images that is 10 pixels left of the label.
                tree.LeftClickAt(sub2.Bounds.X - tree.StateImageList.ImageSize.Width / 2 - 2, sub2.Bounds.Y + sub2.Bounds.Height / 2);
                Assert.Contains(In("sub2", "*"), selection.Cast<string>());
                Assert.True(TestFolder.Pump(() => sub2.CheckState == CheckState.Checked && Item("sub2") == CheckState.Checked));
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void CheckBoxesTurnedOnAfterTheFormIsShown_EveryNodeGetsItsBox_AndAClickTicksTheRoot()
        {
            var form = new Form { Width = 900, Height = 600 };
            var tree = new KeyedTree { Dock = DockStyle.Fill, ShellDragDrop = false, RootedAtFileSystemFolder = folder, ShellControlConnector = new ShellControlConnector() };
            form.Controls.Add(tree);
            form.Show();
            try
            {
                var root = (ShellTreeNode)tree.Nodes[0];
                root.Expand();
                // the nodes are drawn, and so have their icons, before the boxes are turned on
                Assert.True(TestFolder.Pump(() => root.Nodes.Count == 3 && root.Nodes.Cast<TreeNode>().All(n => n.ImageIndex >= 0)));
                tree.CheckBoxes = true;
                // Turning the boxes on must create the state images that the click offset below
                // depends on.
                Assert.NotNull(tree.StateImageList);
                Assert.True(TestFolder.Pump(() => new[] { root }.Concat(root.Nodes.Cast<ShellTreeNode>()).All(n => n.CheckState == CheckState.UnChecked)));

                tree.LeftClickAt(root.Bounds.X - tree.StateImageList.ImageSize.Width / 2 - 2, root.Bounds.Y + root.Bounds.Height / 2);
                // Ticking the root gives one entry for the whole folder, and every child then
                // shows Checked.
                Assert.Equal(new[] { In("*") }, tree.ShellControlConnector.SelectionList.Cast<string>());
                Assert.True(TestFolder.Pump(() => root.CheckState == CheckState.Checked && root.Nodes.Cast<ShellTreeNode>().All(n => n.CheckState == CheckState.Checked)));
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void TheListDrawsEachItemsCheckBoxLeftOfItsIcon_WhereAClickTogglesIt()
        {
            var form = new Form { Width = 900, Height = 600 };
            var list = new KeyedList { Dock = DockStyle.Fill, ShellDragDrop = false, ShellControlConnector = new ShellControlConnector() };
            form.Controls.Add(list);
            // Here the boxes are turned on before the form is shown, the opposite order from the
            // tree test above.
            list.CheckBoxes = true;
            form.Show();
            try
            {
                list.Path = folder;
                // Six entries at the top of the test folder, among them a.txt and b.log.
                Assert.True(TestFolder.Pump(() => list.Items.Count == 6));
                ShellListBaseItem Item(string name) => list.Items.Cast<ShellListBaseItem>().First(i => i.Text == name);
                // what the screen shows in the box Mono's list view keeps left of an item's icon
                PropertyInfo checkRect = typeof(ListViewItem).GetProperty("CheckRectReal", BindingFlags.NonPublic | BindingFlags.Instance);
                bool Shows(ListViewItem item, CheckState state)
                {
                    // An empty box, or one reaching past the icon's left edge, counts as not shown
                    // left of the icon.
                    var box = (Rectangle)checkRect.GetValue(item);
                    if (box.IsEmpty || box.Right > item.GetBounds(ItemBoundsPortion.Icon).Left)
                        return false;
                    using (var shot = new Bitmap(box.Width, box.Height))
                    using (var expected = new Bitmap(box.Width, box.Height))
                    {
                        using (Graphics g = Graphics.FromImage(shot))
                            g.CopyFromScreen(list.PointToScreen(box.Location), Point.Empty, box.Size);
                        using (Graphics g = Graphics.FromImage(expected))
                        {
                            g.Clear(list.BackColor);
                            // The state image index is taken as the CheckState value, so the
                            // expected bitmap is that state's box on the list's background.
                            list.StateImageList.Draw(g, 0, 0, (int)state);
                        }
                        // Walks the pixels row by row: i % width is the column and i / width the
                        // row.
                        return Enumerable.Range(0, box.Width * box.Height).All(i => shot.GetPixel(i % box.Width, i / box.Width).ToArgb() == expected.GetPixel(i % box.Width, i / box.Width).ToArgb());
                    }
                }

                // Mono's list view has no check boxes in Tile view: the list goes through it, and they come back after it
                list.ViewState = ViewState.Tile;
                // Details ticks a.txt and LargeIcons unticks it, so before each click a.txt shows
                // the opposite state; b.log stays unticked to show only the clicked item changed.
                foreach (var (view, ticked) in new[] { (ViewState.Details, CheckState.Checked), (ViewState.LargeIcons, CheckState.UnChecked) })
                {
                    list.ViewState = view;
                    Assert.True(TestFolder.Pump(() => Shows(Item("a.txt"), ticked == CheckState.Checked ? CheckState.UnChecked : CheckState.Checked) && Shows(Item("b.log"), CheckState.UnChecked)), view.ToString());
                    Rectangle icon = Item("a.txt").GetBounds(ItemBoundsPortion.Icon);
                    // 8 pixels left of the icon and 8 above its bottom, aimed at the box drawn
                    // left of the icon.
                    list.LeftClickAt(icon.Left - 8, icon.Bottom - 8);
                    Assert.Equal(ticked == CheckState.Checked, list.ShellControlConnector.SelectionList.Cast<string>().Contains(In("a.txt")));
                    Assert.True(TestFolder.Pump(() => Item("a.txt").CheckState == ticked && Shows(Item("a.txt"), ticked) && Shows(Item("b.log"), CheckState.UnChecked)), view.ToString());
                }
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void UntickingDeepBelowATickedFolder_SplitsEachLevel_AndTickingItAgainJoinsThemBack()
        {
            // No controls here: the selection list is driven on its own.
            var selection = new PathSelectionList();
            selection.AddPathToSelection(In("sub1"));
            Assert.True(TestFolder.Pump(() => Totals(selection) == "1200/2/2"), Totals(selection));

            // inner and sub1 are both split; inner keeps nothing and sub1 keeps c.bin
            selection.RemovePathFromSelection(In("sub1", "inner", "d.bin"));
            Assert.Equal(new[] { In("sub1", "c.bin") }, selection.Cast<string>());
            Assert.Equal(CheckState.Grayed, selection.IsPathSelected(In("sub1")));
            Assert.Equal(CheckState.UnChecked, selection.IsPathSelected(In("sub1", "inner")));
            // 1000/1/0: c.bin alone, and a file entry counts no folder.
            Assert.True(TestFolder.Pump(() => Totals(selection) == "1000/1/0"), Totals(selection));

            selection.AddPathToSelection(In("sub1", "inner", "d.bin"));
            Assert.Equal(new[] { In("sub1", "*") }, selection.Cast<string>());
            Assert.True(TestFolder.Pump(() => Totals(selection) == "1200/2/2"), Totals(selection));
        }

        [Fact]
        public void CheckBoxesWithoutAConnector_TheTreeShowsTheWarning_AndBothStayOff()
        {
            var form = new Form();
            var tree = new ShellTreeView { Dock = DockStyle.Left, ShellDragDrop = false, RootedAtFileSystemFolder = folder };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellDragDrop = false };
            form.Controls.AddRange(new Control[] { list, tree });
            form.Show();
            // the warning is a modal message box: a timer on this thread reads it and presses its OK button, as a user would
            string warning = null;
            // The message box is modal, so tree.CheckBoxes = true does not return until this
            // handler presses its button.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                // Stopped before the click, so the box is answered only once.
                timer.Stop();
                warning = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Controls.OfType<Button>().Single().PerformClick();
            };
            timer.Start();
            try
            {
                tree.CheckBoxes = true;
                // The warning text ends with the full name of the control's type.
                Assert.Equal(Resources.FenroBex_Checkbox_Warning + "RenneBex.ShellTreeView", warning);
                Assert.False(tree.CheckBoxes);
                // the list warns only in the designer
                list.CheckBoxes = true;
                Assert.False(list.CheckBoxes);
            }
            finally
            {
                // Disposed in finally, so no tick outlives the test even when an assert fails.
                timer.Dispose();
                form.Dispose();
            }
        }
    }
}
