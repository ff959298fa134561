/*
 * Runs shell verbs through ShellBrowser, ShellListView and ShellTreeView on a temporary folder,
 * and checks the files they leave and the events they raise. ShellBrowser invokes verbs on its
 * current ObjectName. The views invoke them on their selection, can be stopped by
 * BeforeInvokeCommandOnSelected, and report finished work through OperationPerformed. The two
 * nested subclasses only expose the protected label-edit ends, so a rename can be finished without
 * a user. The last test makes shortcuts and reads them back both with readlink and through the
 * link code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// Shell commands and links over the shell stand-in (stubs/win32) on a folder the test makes: a.txt, b.txt,
    /// sub and sub2. No file is opened (the stand-in hands files to xdg-open): "open" goes to a folder or is cancelled.
    /// </summary>
    [Collection("WinForms")]
    public class ShellCommandTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buf, int size);

        public ShellCommandTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            Directory.CreateDirectory(Path.Combine(folder, "sub2"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Joins the folder with the given names, so In("sub", "b.txt") is the full path of
        /// sub/b.txt.
        /// </summary>
        private string In(params string[] names) => Path.Combine(new[] { folder }.Concat(names).ToArray());


        private class RenamingListView : ShellListView
        {
            /// <summary>
            /// Calls the protected OnAfterLabelEdit with the new label, as the end of a real edit
            /// would.
            /// </summary>
            public void EndEdit(int index, string label) => OnAfterLabelEdit(new LabelEditEventArgs(index, label));
        }

        private class RenamingTreeView : ShellTreeView
        {
            public void EndEdit(TreeNode node, string label) => OnAfterLabelEdit(new NodeLabelEditEventArgs(node, label));
        }

        [Fact]
        public void InvokeContextMenuCommand_RunsEachVerb_UnlessAHandlerStopsIt()
        {
            var browser = new ShellBrowser { Folder = folder };
            var verbs = new List<string>();
            int renameSelected = 0;
            // Records each verb with the first affected path, so both the order of commands and
            // their targets can be checked.
            browser.BeforeShellCommand += (s, e) => verbs.Add(e.Verb + " " + e.Paths[0]);
            browser.RenameItemSelected += (s, e) => renameSelected++;

            browser.ObjectName = "a.txt";
            Assert.True(browser.InvokeContextMenuCommand(ShellCommand.Copy));
            browser.ObjectName = "b.txt";
            Assert.True(browser.InvokeContextMenuCommand(ShellCommand.Cut));
            browser.ObjectName = "sub";
            // Copy and then cut replace each other on the clipboard, so the paste into sub moves
            // only b.txt: a.txt stays, and b.txt leaves the folder.
            Assert.True(browser.InvokeContextMenuCommand(ShellCommand.Paste));
            Assert.True(browser.InvokeContextMenuCommand("newfolder"));
            Assert.True(browser.InvokeContextMenuCommand(ShellCommand.Properties));
            // The newfolder verb makes New folder inside the current item, sub.
            Assert.Equal(new[] { In("sub", "New folder") }, Directory.GetDirectories(In("sub")));
            Assert.Equal(new[] { In("sub", "b.txt") }, Directory.GetFiles(In("sub")));
            Assert.False(File.Exists(In("b.txt")));

            browser.ObjectName = "a.txt";
            Assert.True(browser.InvokeContextMenuCommand(ShellCommand.Rename));
            // The rename verb doesn't rename by itself; it raises RenameItemSelected once, and
            // RenameObject then does the rename and returns the new name.
            Assert.Equal(1, renameSelected);
            Assert.Equal("c.txt", browser.RenameObject("c.txt"));
            Assert.Equal("a", File.ReadAllText(In("c.txt")));
            Assert.True(browser.InvokeContextMenuCommand(ShellCommand.Delete));
            Assert.False(File.Exists(In("c.txt")));
            Assert.Equal(new[] { "copy", "cut", "paste", "newfolder", "properties", "rename", "delete" }, verbs.Select(v => v.Split(' ')[0]));
            // Substring(4) strips "cut ", leaving the full path of b.txt.
            Assert.Equal(In("b.txt"), verbs[1].Substring(4));

            // BeforeShellCommand and ContextMenuItemSelected can each stop a command
            browser.ObjectName = "sub2";
            browser.BeforeShellCommand += (s, e) => e.ExecuteShellCommand = false;
            // BeforeShellCommand clearing ExecuteShellCommand makes the invocation return false.
            Assert.False(browser.InvokeContextMenuCommand(ShellCommand.Delete));
            var selected = new List<string>();
            var stopping = new ShellBrowser { Folder = folder, ObjectName = "sub2" };
            stopping.ContextMenuItemSelected += (s, e) => { selected.Add(e.Command); e.ExecuteCommand = false; };
            Assert.False(stopping.InvokeContextMenuCommand(ShellCommand.Delete));
            // ContextMenuItemSelected sees the verb text and, by clearing ExecuteCommand, leaves
            // sub2 in place.
            Assert.Equal(new[] { "delete" }, selected);
            Assert.True(Directory.Exists(In("sub2")));
        }

        [Fact]
        public void ListViewAndTreeView_InvokeCommandOnSelected_CanBeCancelled_AndReportTheOperation()
        {
            var form = new Form();
            var list = new RenamingListView { Dock = DockStyle.Fill, LabelEdit = true };
            var tree = new RenamingTreeView { Dock = DockStyle.Left };
            form.Controls.Add(list);
            form.Controls.Add(tree);
            form.Show();
            try
            {
                var operations = new List<string>();
                // Each record is the operation, the affected names sorted and comma-joined, and
                // the destination, which is empty when there is none.
                EventHandler<OperationEventArgs> record = (s, e) =>
                    operations.Add(e.Operation + " " + string.Join(",", e.AffectedObjects.Cast<string>().Select(Path.GetFileName).OrderBy(n => n)) + " " + e.Destination);
                list.OperationPerformed += record;
                tree.OperationPerformed += record;
                list.Path = folder;
                // The list fills asynchronously; the four items are a.txt, b.txt, sub and sub2.
                TestFolder.Pump(() => list.Items.Count == 4);
                ListViewItem Item(string name) => list.Items.Cast<ListViewItem>().First(i => i.Text == name);

                var cancel = true;
                list.BeforeInvokeCommandOnSelected += (s, e) => e.InvocationProcessed = cancel;
                Item("b.txt").Selected = true;
                // A handler setting InvocationProcessed takes the command over: the call reports
                // true, but b.txt is not deleted.
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Delete));
                Assert.True(File.Exists(In("b.txt")));
                cancel = false;

                // rename through label edit: the "rename" verb starts it, the edited label renames
                list.SelectedItems.Clear();
                Item("a.txt").Selected = true;
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Rename));
                list.EndEdit(Item("a.txt").Index, "c.txt");
                // The rename is reported as a.txt, with c.txt's full path as the destination.
                Assert.True(File.Exists(In("c.txt")));

                // a copy pasted on a folder is reported with the copied file, which the copy put on the clipboard
                list.SelectedItems.Clear();
                Item("b.txt").Selected = true;
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Copy));
                // Copy puts the selected file's full path on the clipboard as a file drop list,
                // which the paste below reads.
                Assert.Equal(new[] { In("b.txt") }, Clipboard.GetFileDropList().Cast<string>());
                list.SelectedItems.Clear();
                Item("sub").Selected = true;
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Paste));
                Assert.True(File.Exists(In("sub", "b.txt")));
                list.SelectedItems.Clear();

                // a selection of two goes to the shell as one command
                TestFolder.Pump(() => list.Items.Cast<ListViewItem>().Any(i => i.Text == "c.txt"));
                Item("b.txt").Selected = true;
                Item("c.txt").Selected = true;
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Delete));
                Assert.False(File.Exists(In("b.txt")) || File.Exists(In("c.txt")));
                // Three operations were reported: the cancelled delete and the copy are absent,
                // and the delete carries no destination.
                Assert.Equal(new[] { "Rename a.txt " + In("c.txt"), "Add, Paste b.txt " + In("sub"), "Delete, Remove b.txt,c.txt " }, operations);
                // the change notification takes the deleted items out of the list and out of its selection
                Assert.True(TestFolder.Pump(() => list.Items.Count == 2));
                Assert.Empty(list.SelectedIndices);

                // "open" on a folder browses into it
                list.SelectedItems.Clear();
                Item("sub").Selected = true;
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Open));
                // The list browses into sub, and its Path ends with a separator.
                Assert.Equal(In("sub") + "/", list.Path);

                // the tree pastes into the selected folder; the paste (the copied files, from the clipboard) and a delete are reported
                operations.Clear();
                tree.RootedAtFileSystemFolder = folder;
                tree.SelectedPath = In("sub");
                Assert.True(tree.InvokeCommandOnSelected(ShellCommand.Copy));
                tree.SelectedPath = In("sub2");
                // Copy on the tree puts the folder sub on the clipboard; pasting with sub2
                // selected copies it into sub2.
                Assert.True(tree.InvokeCommandOnSelected(ShellCommand.Paste));
                Assert.True(Directory.Exists(In("sub2", "sub")));
                tree.SelectedPath = In("sub");
                cancel = true;
                tree.BeforeInvokeCommandOnSelected += (s, e) => e.InvocationProcessed = cancel;
                Assert.True(tree.InvokeCommandOnSelected(ShellCommand.Delete));
                Assert.True(Directory.Exists(In("sub")));
                cancel = false;
                // With the handler no longer cancelling, the same delete removes sub.
                Assert.True(tree.InvokeCommandOnSelected(ShellCommand.Delete));
                Assert.False(Directory.Exists(In("sub")));
                Assert.Equal(new[] { "Add, Paste sub " + In("sub2"), "Delete, Remove sub " }, operations);
                // a renamed node is reported with its old path, the new one being the target
                tree.SelectedPath = In("sub2");
                tree.EndEdit(tree.SelectedNode, "sub3");
                Assert.True(Directory.Exists(In("sub3")));
                // The last operation is the rename, listed by its old name with the new path as
                // its destination.
                Assert.Equal("Rename sub2 " + In("sub3"), operations.Last());
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void Shortcuts_AreSymlinks_ThatTheLinkCodeReads()
        {
            var form = new Form();
            var list = new ShellListView { Dock = DockStyle.Fill };
            form.Controls.Add(list);
            form.Show();
            try
            {
                list.Path = folder;
                // CreateShortcut adds .lnk to the name and makes a symlink to the target.
                list.CreateShortcut("to sub", In("sub"));
                list.CreateShortcut("to a", In("a.txt"));
                var buffer = new byte[512];
                // readlink returns the byte count, or -1 on failure; Math.Max turns -1 into an
                // empty string so the assertion fails plainly.
                int length = readlink(In("to sub.lnk"), buffer, buffer.Length);
                Assert.Equal(In("sub"), Encoding.UTF8.GetString(buffer, 0, Math.Max(length, 0)));

                var browser = new ShellBrowser { Folder = folder, ObjectName = "to sub.lnk" };
                // IsLinkToFolder gives the target path for a link to a folder and an empty string
                // for a link to a file.
                Assert.Equal(In("sub"), browser.IsLinkToFolder());
                Assert.Equal(In("sub"), browser.AbsoluteItemIdList.LinkTarget.Path);
                browser.ObjectName = "to a.lnk";
                Assert.Equal(string.Empty, browser.IsLinkToFolder());
                Assert.Equal(In("a.txt"), browser.AbsoluteItemIdList.LinkTarget.Path);
                // a file that is no link is its own target
                browser.ObjectName = "b.txt";
                Assert.Equal(In("b.txt"), browser.AbsoluteItemIdList.LinkTarget.Path);

                // the list view follows a link to a file before its shell command runs (cancelled here: it would open the file)
                list.Refresh(RefreshLevel.Full);
                // After a full refresh the list holds six items: the two shortcuts added to the
                // four originals.
                TestFolder.Pump(() => list.Items.Count == 6);
                list.Items.Cast<ListViewItem>().First(i => i.Text == "to a.lnk").Selected = true;
                var verbs = new List<string>();
                list.BeforeShellCommand += (s, e) => { verbs.Add(e.Verb); e.ExecuteShellCommand = false; };
                // The open verb reaches BeforeShellCommand, whose veto makes the call return
                // false.
                Assert.False(list.InvokeCommandOnSelected(ShellCommand.Open));
                Assert.Equal(new[] { "open" }, verbs);
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}
