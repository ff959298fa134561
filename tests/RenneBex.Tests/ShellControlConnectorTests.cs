/*
 * Tests a connector that links a shell tree, list, combo box, history strip and file preview on
 * one form. Navigating any one of them is expected to move the others, selecting a file in the
 * list is expected to load it into the preview, and a missing folder must change nothing. The
 * history strip's back and forward buttons then walk the recorded folders. Each step pumps
 * messages until every control agrees, and the form is disposed in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    [Collection("WinForms")]
    public class ShellControlConnectorTests : IDisposable
    {
        /// <summary>
        /// TestFolder.Make provides the folder; the test relies on it holding sub1 (with only
        /// "inner" in it), sub2 and a.txt.
        /// </summary>
        private readonly string folder = TestFolder.Make();

        public void Dispose() => Directory.Delete(folder, true);

        private string In(params string[] names) => Path.Combine(new[] { folder }.Concat(names).ToArray());

        [Fact]
        public void Connector_KeepsTreeListComboAndPreviewTogether_AndTheHistoryGoesBackAndForward()
        {
            var form = new Form { Width = 900, Height = 600 };
            var connector = new ShellControlConnector();
            // rooted at the test folder: see ShellTreeViewTests
            var tree = new ShellTreeView { Dock = DockStyle.Left, ShellDragDrop = false, RootedAtFileSystemFolder = folder };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellDragDrop = false };
            var combo = new ShellComboBox { Dock = DockStyle.Top };
            var history = new ShellHistoryToolStrip { Dock = DockStyle.Top };
            var preview = new ShellFilePreview { Dock = DockStyle.Right };
            form.Controls.AddRange(new Control[] { list, tree, preview, combo, history });
            // A single connector instance is shared by all five controls; the chained assignment
            // gives the tree, list and combo the same object.
            tree.ShellControlConnector = list.ShellControlConnector = combo.ShellControlConnector = connector;
            history.ShellControlConnector = preview.ShellControlConnector = connector;
            form.Show();
            try
            {
                // The tree and combo must match exactly, while the list's path goes through
                // SamePath; the combo must also have a current folder at all.
                bool AllOn(string path) => tree.SelectedPath == path && PathCollection.SamePath(path, list.Path)
                    && combo.CurrentFolderIdList != null && combo.SelectedPath == path;
                // Describes where each control stands, for the failure messages.
                string Where() => tree.SelectedPath + " " + list.Path + " " + combo.CurrentFolderIdList?.Path;

                list.Path = folder;
                Assert.True(TestFolder.Pump(() => AllOn(folder)), Where());
                tree.SelectedPath = In("sub1");
                Assert.True(TestFolder.Pump(() => AllOn(In("sub1"))), Where());
                Assert.Equal(new[] { "inner" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // Typing a path into the combo's overlay text box is also expected to move every
                // control.
                combo.TryExecuteOverlayTextBoxCommand(In("sub2"));
                Assert.True(TestFolder.Pump(() => AllOn(In("sub2"))), Where());
                // GoUp moves the list to the parent, which is the test folder itself.
                list.GoUp();
                Assert.True(TestFolder.Pump(() => AllOn(folder)), Where());

                // the file selected in the list is the one the preview shows
                list.SelectedItems.Clear();
                list.Items.Cast<ListViewItem>().First(i => i.Text == "a.txt").Selected = true;
                Assert.True(TestFolder.Pump(() => preview.Path == In("a.txt")));
                // Selecting a file must not move the tree: it stays on the folder.
                Assert.Equal(folder, tree.SelectedPath);

                // a folder that does not exist is ignored: no control moves and the history stays
                int count = connector.HistoryCount;
                list.ShowErrorMessages = false;
                // Error messages are off so the missing folder raises no dialog; the check that
                // follows runs without pumping, since nothing may move.
                list.Path = In("missing");
                Assert.True(AllOn(folder));
                Assert.Equal(count, connector.HistoryCount);

                // the visited folders, back and forward through the history strip's buttons (blank placeholder images)
                Assert.NotNull(history.HistoryBackButton.Image);
                Assert.NotNull(history.HistoryForwardButton.Image);
                // Only entries under the test folder are compared, so any entries recorded outside
                // it are dropped; the second folder entry comes from GoUp.
                Assert.Equal(new[] { folder, In("sub1"), In("sub2"), folder }, connector.GetHistoryEnumerable().Select(i => i.PIDL.Path).Where(p => p.StartsWith(folder)));
                history.HistoryBackButton.PerformClick();
                Assert.True(TestFolder.Pump(() => AllOn(In("sub2"))), Where());
                history.HistoryBackButton.PerformClick();
                Assert.True(TestFolder.Pump(() => AllOn(In("sub1"))), Where());
                // After going back twice from the last folder entry to sub1, forward returns to
                // sub2.
                history.HistoryForwardButton.PerformClick();
                Assert.True(TestFolder.Pump(() => AllOn(In("sub2"))), Where());
                // At sub2 one entry (the last folder visit) still lies ahead, so a forward move by
                // 1 is possible.
                Assert.True(connector.IsMovePossible(1));
                // Moving through the history must not add entries.
                Assert.Equal(count, connector.HistoryCount);
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}
