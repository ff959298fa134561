/*
 * Tests a path edit control on a shown form against a fresh temp folder holding sub/, report.txt
 * and notes.log. In folder mode, the button's folder browser picks sub/. In file mode, the open
 * dialog shows the filter's descriptions and resolves a bare name typed in the path's folder. Each
 * test clears the recorded Change paths before the click, so it can check that exactly one Change
 * follows the chosen path. The form is disposed before the folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// PathEdit on a form, its button answered through the dialog it opens (see DialogUser).
    /// </summary>
    [Collection("WinForms")]
    public class PathEditTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Form form = new Form();
        private readonly PathEdit edit = new PathEdit { Dock = DockStyle.Top };
        /// <summary>
        /// Holds the edit's Path as it stands at each Change event.
        /// </summary>
        private readonly List<string> changes = new List<string>();

        public PathEditTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "report.txt"), "r");
            File.WriteAllText(Path.Combine(folder, "notes.log"), "n");
            edit.Parent = form;
            // Reads edit.Path inside the handler, so each entry is the value the edit already
            // holds when it raises Change.
            edit.Change += (s, e) => changes.Add(edit.Path);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FolderMode_ButtonBrowsesForAFolder_AndTheChosenFolderBecomesThePath()
        {
            edit.FolderMode = true;
            edit.DialogTitle = "Where to?";
            edit.Path = folder;
            Assert.True(edit.IsValidPath);
            // The browser's root is set before the click, so the dialog opens with that root.
            edit.FolderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            changes.Clear();

            // DialogUser.Answer runs the click and answers the modal dialog it opens in the
            // callback: here by checking the title label, picking sub/ and pressing OK.
            DialogUser.Answer(() => edit.Button.PerformClick(), dialog =>
            {
                Assert.Contains(dialog.Controls.OfType<Label>(), l => l.Text == "Where to?");
                DialogUser.Pick(dialog, Path.Combine(folder, "sub"));
                DialogUser.Press(dialog, "OK");
            });

            Assert.Equal(Path.Combine(folder, "sub"), edit.Path);
            // Exactly one Change is expected for the pick, carrying the new path.
            Assert.Equal(new[] { edit.Path }, changes);
            Assert.True(edit.IsValidPath);
            // A path naming a file is not a valid path while the edit is in folder mode.
            edit.Path = Path.Combine(folder, "report.txt");
            Assert.False(edit.IsValidPath);
        }

        [Fact]
        public void FileMode_ButtonOpensTheFileDialogWithFilterAndDefaultExt_InTheFolderOfThePath()
        {
            // Filter pairs of description|pattern; the dialog's type box is expected to list only
            // the two descriptions.
            edit.FileFilter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            edit.DefaultExt = "txt";
            // The path names a file that does not exist, so it is invalid, but its folder is where
            // the dialog opens.
            edit.Path = Path.Combine(folder, "missing.txt");
            Assert.False(edit.IsValidPath);
            var notified = new List<string>();
            edit.PropertyChanged += (s, e) => notified.Add(e.PropertyName);
            changes.Clear();

            DialogUser.Answer(() => edit.Button.PerformClick(), dialog =>
            {
                Assert.Contains(dialog.Controls.OfType<ComboBox>(), c => c.Items.Cast<object>().Select(i => i.ToString()).SequenceEqual(new[] { "Text files (*.txt)", "All files (*.*)" }));
                // only the file's name is typed: the dialog is in the folder of the path, and adds DefaultExt
                dialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = "report";
                DialogUser.Press(dialog, "Open");
            });

            Assert.Equal(Path.Combine(folder, "report.txt"), edit.Path);
            // A single chosen file gives FileNames with just that path.
            Assert.Equal(new[] { edit.Path }, edit.FileNames);
            Assert.Equal(new[] { edit.Path }, changes);
            // Setting the path from the dialog is expected to raise PropertyChanged for "Path" as
            // well as Change.
            Assert.Contains("Path", notified);
            Assert.True(edit.IsValidPath);
            // Switching to folder mode makes the same file path invalid.
            edit.FolderMode = true;
            Assert.False(edit.IsValidPath);
        }
    }
}
