using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// The folder the shell control tests browse over the shell stand-in (stubs/win32): a.txt, b.log (3000 bytes),
    /// link.txt (a symlink to a.txt), the folders sub1/inner and sub2, and the hidden folder .hidden.
    /// </summary>
    internal static class TestFolder
    {
        [DllImport("libc")]
        private static extern int symlink(string target, string path);

        public static string Make()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub1", "inner"));
            Directory.CreateDirectory(Path.Combine(folder, "sub2"));
            Directory.CreateDirectory(Path.Combine(folder, ".hidden"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
            File.WriteAllBytes(Path.Combine(folder, "b.log"), new byte[3000]);
            symlink("a.txt", Path.Combine(folder, "link.txt"));
            return folder;
        }

        /// <summary>Pumps the test thread's messages until the condition holds or 20 seconds have passed.</summary>
        public static bool Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return until();
        }

        public static string[] Texts(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal).ToArray();
    }

    [Collection("WinForms")]
    public class ShellTreeViewTests : IDisposable
    {
        private readonly string folder = TestFolder.Make();

        public void Dispose() => Directory.Delete(folder, true);

        private string In(params string[] names) => Path.Combine(new[] { folder }.Concat(names).ToArray());

        [Fact]
        public void Tree_ShowsItsRoots_ExpandsObeyingShowFilesAndShowHidden_SelectsFolders_AndCreatesOne()
        {
            var form = new Form();
            // shell drag and drop creates Windows' drag helper, which aborts Mono
            var tree = new ShellTreeView { Dock = DockStyle.Fill, ShellDragDrop = false, ShowErrorMessages = false };
            form.Controls.Add(tree);
            form.Show();
            try
            {
                Assert.True(TestFolder.Pump(() => tree.Nodes.Count > 0));
                Assert.Equal(new[] { "Computer" }, TestFolder.Texts(tree.Nodes));
                Assert.Equal(new[] { "/" }, TestFolder.Texts(tree.Nodes[0].Nodes));

                // a refresh refills a branch of more than 500 children from scratch, and a shared /tmp may have
                // that many, so the rest runs in a tree rooted at the test folder
                tree.RootedAtFileSystemFolder = folder;
                TreeNode root = tree.Nodes[0];
                root.Expand();
                Assert.Equal(new[] { ".hidden", "sub1", "sub2" }, TestFolder.Texts(root.Nodes));
                tree.ShowHidden = false;
                tree.Nodes[0].Expand();
                Assert.Equal(new[] { "sub1", "sub2" }, TestFolder.Texts(tree.Nodes[0].Nodes));
                tree.ShowFiles = true;
                tree.Nodes[0].Expand();
                Assert.Equal(new[] { "a.txt", "b.log", "link.txt", "sub1", "sub2" }, TestFolder.Texts(tree.Nodes[0].Nodes));
                tree.ShowFiles = false;

                tree.SelectedPath = In("sub2");
                Assert.Equal(In("sub2"), tree.SelectedPath);
                Assert.True(tree.GotoFolderIdList(new ItemIdList(In("sub1", "inner")), ShellTreeView.GotoFolderIdListAction.Select));
                Assert.Equal(In("sub1", "inner"), tree.SelectedPath);
                Assert.Equal("inner", tree.SelectedNode.Text);
                // a folder that does not exist has no ID list: nothing is selected and the selection stays
                Assert.False(tree.GotoFolderIdList(new ItemIdList(In("missing")), ShellTreeView.GotoFolderIdListAction.Select));
                tree.SelectedPath = In("missing");
                Assert.Equal(In("sub1", "inner"), tree.SelectedPath);

                // CreateDir makes the folder below the selected one and selects its node
                tree.SelectedPath = folder;
                tree.CreateDir("made", false);
                Assert.True(Directory.Exists(In("made")));
                Assert.Equal(In("made"), tree.SelectedPath);
                Assert.Contains("made", TestFolder.Texts(tree.Nodes[0].Nodes));
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}
