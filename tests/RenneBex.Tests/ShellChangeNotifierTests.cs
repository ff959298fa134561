/*
 * Tests shell change notification and the shell list and tree views on a temp folder made for each
 * test, holding sub/ and old.txt. The first test enables a non-recursive, filtered notifier,
 * performs file operations, and pumps messages until the expected Change events arrive. It checks
 * that ChangePIDL carries the same events and paths, then turns on Recursive. The second test
 * shows a list and a tree rooted at the folder and pumps until both follow creates, a folder
 * rename and a delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// Change notification over the shell stand-in (inotify, delivered through Mono's XplatUI.PostMessage) on a folder
    /// the test makes: sub/ and old.txt.
    /// </summary>
    [Collection("WinForms")]
    public class ShellChangeNotifierTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        // File.Move under Mono links and unlinks; rename(2) is what a rename is
        [DllImport("libc")]
        private static extern int rename(string from, string to);

        public ShellChangeNotifierTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "old.txt"), "x");
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Joins the given parts under the test folder: In("sub", "deep.txt") gives
        /// folder/sub/deep.txt.
        /// </summary>
        private string In(params string[] parts) => Path.Combine(new[] { folder }.Concat(parts).ToArray());


        [Fact]
        public void WatchedFolder_RaisesChangeAndChangePIDL_ForCreateRenameDelete_AsFilteredAndRecursive()
        {
            var changes = new List<string>();
            var pidls = new List<string>();
            // The filter leaves out FileChange, so writing the file's contents adds no event;
            // Recursive off means events in sub/ are not reported.
            using (var notifier = new ShellChangeNotifier { Recursive = false, EventFilter = NotificationEvents.FileCreate | NotificationEvents.FileRename | NotificationEvents.FileDelete })
            {
                // Each entry is "Event Path1 Path2"; events with one path have an empty Path2,
                // which leaves a trailing space.
                notifier.Change += (s, e) => changes.Add(e.Event + " " + e.Path1 + " " + e.Path2);
                // Pidl2 is null for one-path events, so the same trailing space results and the
                // strings can equal the Change ones.
                notifier.ChangePIDL += (s, e) => pidls.Add(e.Event + " " + e.Pidl1.Path + " " + e.Pidl2?.Path);
                notifier.Directories.Add(folder);
                notifier.Enabled = true;

                File.WriteAllText(In("new.txt"), "written");   // FileChange (written) is not in EventFilter
                rename(In("new.txt"), In("renamed.txt"));
                File.Delete(In("renamed.txt"));
                File.WriteAllText(In("sub", "inner.txt"), "");   // below the folder: not watched without Recursive
                File.WriteAllText(In("last.txt"), "");
                // Pumps until four events have arrived; on failure the message lists what did
                // come.
                Assert.True(TestFolder.Pump(() => changes.Count >= 4), string.Join("|", changes));
                // inner.txt is missing from the expected list because it lies below the folder
                // while Recursive is off.
                var expected = new[] {
                    "FileCreate " + In("new.txt") + " ",
                    "FileRename " + In("new.txt") + " " + In("renamed.txt"),
                    "FileDelete " + In("renamed.txt") + " ",
                    "FileCreate " + In("last.txt") + " " };
                Assert.Equal(expected, changes);
                Assert.Equal(expected, pidls);

                changes.Clear();
                // Recursive is switched while the notifier stays enabled; the next file in sub/
                // must then be reported.
                notifier.Recursive = true;
                File.WriteAllText(In("sub", "deep.txt"), "");
                Assert.True(TestFolder.Pump(() => changes.Count >= 1));
                // Single requires exactly one event for the one new file.
                Assert.Equal("FileCreate " + In("sub", "deep.txt") + " ", changes.Single());
            }
        }

        [Fact]
        public void ListAndTreeView_WithAutomaticRefresh_FollowTheFolder()
        {
            using (var form = new Form())
            {
                var list = new ShellListView { Dock = DockStyle.Right };
                var tree = new ShellTreeView { Dock = DockStyle.Left };
                form.Controls.Add(list);
                form.Controls.Add(tree);
                form.Show();
                list.Path = folder;
                tree.RootedAtFileSystemFolder = folder;
                // Both probes sort names ordinally and join them with commas, so the comparisons
                // do not depend on listing order.
                Func<string> listed = () => string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t, StringComparer.Ordinal));
                // Reads the children of the tree's first node, which is the folder the tree is
                // rooted at.
                Func<string> folders = () => string.Join(",", tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal));
                Assert.True(TestFolder.Pump(() => listed() == "old.txt,sub" && folders() == "sub"), listed() + " / " + folders());
                Assert.True(list.AutomaticRefresh && tree.AutomaticRefresh);

                Directory.CreateDirectory(In("made"));
                File.WriteAllText(In("new.txt"), "");
                Assert.True(TestFolder.Pump(() => listed() == "made,new.txt,old.txt,sub" && folders() == "made,sub"), listed() + " / " + folders());

                // rename(2) on a folder must show as a rename in both views, with no leftover
                // "made".
                rename(In("made"), In("renamed"));
                File.Delete(In("old.txt"));
                // The pump waits for the folder rename and the deletion of old.txt to reach both
                // views.
                Assert.True(TestFolder.Pump(() => listed() == "new.txt,renamed,sub" && folders() == "renamed,sub"), listed() + " / " + folders());
            }
        }
    }
}
