/*
 * Drives the folder browser through its classic dialog as a user would, in a temp folder with two
 * subfolders. DialogUser.Answer runs the modal ShowDialog call while a timer on the same thread
 * finds the dialog and passes it to a callback. The callback walks the dialog's tree with Pick and
 * clicks a button with Press, and the test then checks what the browser kept after OK and after
 * Cancel.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// Answers a modal dialog as a user would: a timer tick on the dialog's own message loop hands the
    /// open dialog form to answer, which picks and presses a button. A dialog still open on a later
    /// tick is cancelled and fails the test.
    /// </summary>
    internal static class DialogUser
    {
        public static void Answer(Action open, Action<Form> answer)
        {
            Exception error = null;
            Form answered = null;
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // InvokeRequired false keeps to forms of this thread, and LastOrDefault takes the
                // newest modal form, the one on top.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !f.InvokeRequired);
                if (dialog == null)
                    return;
                // A dialog seen again after answer already ran was not closed by it; only the
                // first such error is kept.
                if (answered != null)
                    error = error ?? new Exception("the dialog stayed open: " + dialog.Text);
                else
                {
                    answered = dialog;
                    try { answer(dialog); }
                    catch (Exception ex) { error = ex; }
                }
                // Cancelling ends ShowDialog, so a failed or unanswered dialog hands control back
                // to open() instead of blocking the test.
                if (error != null)
                    dialog.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            try { open(); }
            finally { timer.Dispose(); }
            if (error != null)
                throw new Exception("answering the dialog failed", error);
            // Fails when no modal dialog was ever found.
            Assert.NotNull(answered);
        }

        /// <summary>
        /// Selects path in the classic folder dialog's tree, expanding the nodes down to it.
        /// </summary>
        public static void Pick(Form dialog, string path)
        {
            TreeView tree = dialog.Controls.OfType<TreeView>().Single();
            TreeNodeCollection nodes = tree.Nodes[0].Nodes;
            while (true)
            {
                // A node tagged "/" matches any path; otherwise a node matches its own path or a
                // directory above it. For folder/sub1 the walk goes down through each directory
                // above it to sub1, and First throws if no child matches.
                TreeNode node = nodes.Cast<TreeNode>().First(n => n.Tag as string == "/" || path == (string)n.Tag || path.StartsWith(n.Tag + "/"));
                node.Expand();
                if (path == (string)node.Tag)
                {
                    tree.SelectedNode = node;
                    return;
                }
                nodes = node.Nodes;
            }
        }

        public static void Press(Form dialog, string button) => dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
    }

    /// <summary>
    /// The xUnit collection keeps these form-showing tests from running in parallel, since Answer
    /// looks at every open form.
    /// </summary>
    [Collection("WinForms")]
    public class BrowseForFolderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder from the
        /// constructor, removed again by Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public BrowseForFolderTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub1"));
            Directory.CreateDirectory(Path.Combine(folder, "sub2"));
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void WithoutTheVistaDialog_TheClassicDialogGivesSelectedPathAndIdList_CancelKeepsThem()
        {
            var browse = new BrowseForFolder { RootFolder = Environment.SpecialFolder.MyComputer, Description = "Pick a folder", ShowNewFolderButton = false };
            // A starting path apart from both subfolders, so the asserts show that the pick
            // replaced it.
            browse.SelectedPath = folder;
            DialogResult result = DialogResult.None;
            DialogUser.Answer(() => result = browse.ShowDialog(), dialog =>
            {
                Assert.Equal("My Computer", dialog.Controls.OfType<TreeView>().Single().Nodes[0].Text);
                Assert.Contains(dialog.Controls.OfType<Label>(), l => l.Text == "Pick a folder");
                Assert.DoesNotContain(dialog.Controls.OfType<Button>(), b => b.Visible && b.Text.Contains("New Folder"));
                DialogUser.Pick(dialog, Path.Combine(folder, "sub1"));
                DialogUser.Press(dialog, "OK");
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(Path.Combine(folder, "sub1"), browse.SelectedPath);
            Assert.Equal(Path.Combine(folder, "sub1"), browse.SelectedFolderIdList.Path);
            // the common item dialog's class is not registered here: the code fell back and keeps to it
            Assert.Equal(ShellBrowser.IsVistaOrLater, browse.ForceOldDialog);

            // The second run picks sub2 and cancels, so both SelectedPath and the id list must
            // still give sub1.
            DialogUser.Answer(() => result = browse.ShowDialog(), dialog =>
            {
                DialogUser.Pick(dialog, Path.Combine(folder, "sub2"));
                DialogUser.Press(dialog, "Cancel");
            });
            Assert.Equal(DialogResult.Cancel, result);
            Assert.Equal(Path.Combine(folder, "sub1"), browse.SelectedPath);
            Assert.Equal(Path.Combine(folder, "sub1"), browse.SelectedFolderIdList.Path);
        }
    }
}
