/*
 * Each test makes a temp tree with files, folders, a hidden file and a symbolic link, and Dispose
 * deletes it. The tests go from paths and special folders to ItemIdList values and back, walk a
 * folder through ShellBrowser.Next under name filters and the FileSystemOnly switch, read
 * attributes of the browser's current item, and read column headers, texts, values and widths.
 * Names drains one walk into a sorted list so the results can be compared whatever the enumeration
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// ShellBrowser and ItemIdList over the shell stand-in (stubs/win32) on a folder the test makes:
    /// a.txt, b.log, .hidden, sub1/inner, sub2 and link.txt, a symlink to a.txt.
    /// </summary>
    public class ShellBrowserTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Creates link.txt pointing to the relative name "a.txt", which POSIX resolves against the
        /// link's own folder.
        /// </summary>
        [DllImport("libc")]
        private static extern int symlink(string target, string path);

        public ShellBrowserTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub1", "inner"));
            Directory.CreateDirectory(Path.Combine(folder, "sub2"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
            File.WriteAllBytes(Path.Combine(folder, "b.log"), new byte[3000]);
            File.WriteAllText(Path.Combine(folder, ".hidden"), "");
            symlink("a.txt", Path.Combine(folder, "link.txt"));
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Ordinal sorting places ".hidden" ahead of the letters; the test reuses one browser,
        /// relying on each Filter change to start the walk again.
        /// </summary>
        private List<string> Names(ShellBrowser browser)
        {
            var names = new List<string>();
            while (browser.Next())
                names.Add(browser.ObjectName);
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        [Fact]
        public void PathsAndSpecialFolders_GoToItemIdListsAndBack()
        {
            var list = new ItemIdList(Path.Combine(folder, "sub1"));
            Assert.Equal(Path.Combine(folder, "sub1"), list.Path);
            Assert.Equal(list.Path, list.DisplayPath);
            Assert.Equal("sub1", list.Caption);
            Assert.Equal(folder, list.Parent.Path);
            Assert.Equal(folder, list.ParentPath);
            // the drive "/" has no parent path, like a drive root on Windows
            Assert.Null(new ItemIdList("/").ParentPath);
            Assert.True(list.IsFolder);
            Assert.False(new ItemIdList(Path.Combine(folder, "a.txt")).IsFolder);

            var desktop = new ItemIdList(ShellFolder.Desktop);
            Assert.Equal(0, desktop.Count);
            Assert.Equal("Desktop", desktop.Caption);
            Assert.True(desktop.IsSpecialFolder(ShellFolder.Desktop));
            var computer = new ItemIdList(ShellFolder.Drives);
            Assert.Equal("Computer", computer.Caption);
            Assert.True(computer.IsParentOf(list));
            // Two lists built separately for the folder's parent compare equal, so Equals goes by
            // the location the list names.
            Assert.True(list.Parent.Parent.Equals(new ItemIdList(Path.GetDirectoryName(folder))));
            Assert.Equal(Environment.GetEnvironmentVariable("HOME"), new ItemIdList(ShellFolder.Personal).Path);

            // a path that does not exist gives an invalid list, and a browser keeps its folder
            var missing = new ItemIdList(Path.Combine(folder, "missing"));
            Assert.True(missing.IsInvalid);
            Assert.Equal(string.Empty, missing.Path);
            var browser = new ShellBrowser { Folder = folder };
            browser.Folder = Path.Combine(folder, "missing");
            // Setting a missing folder quietly keeps the old one, and the Folder property reads
            // back with a trailing "/".
            Assert.Equal(folder + "/", browser.Folder);
            browser.ShowErrorMessages = true;
            // With ShowErrorMessages on, the same assignment throws; ShellTreeView.FillFolder
            // catches this exception type when it sets FolderIdList.
            Assert.Throws<DirectoryNotFoundException>(() => browser.Folder = Path.Combine(folder, "missing"));
        }

        [Fact]
        public void Next_EnumeratesTheFolder_ObeyingFilterAndFileSystemOnly()
        {
            var browser = new ShellBrowser { Folder = folder };
            Assert.Equal(new[] { ".hidden", "a.txt", "b.log", "link.txt", "sub1", "sub2" }, Names(browser));
            browser.Filter = "*.txt";
            // Folders pass the "*.txt" filter alongside the matching files, while b.log and
            // .hidden drop out.
            Assert.Equal(new[] { "a.txt", "link.txt", "sub1", "sub2" }, Names(browser));
            // Several patterns joined by ";" match a name if any one of them does.
            browser.Filter = "*.log;*.txt";
            Assert.Contains("b.log", Names(browser));

            browser.Filter = null;
            browser.FileSystemOnly = true;
            browser.SpecialFolder = ShellFolder.Desktop;
            var roots = new List<string>();
            while (browser.Next())
                roots.Add(browser.GetShellObjectName());
            // The Desktop walk is compared unsorted: the home folder's name comes first, then
            // Computer.
            Assert.Equal(new[] { Path.GetFileName(Environment.GetEnvironmentVariable("HOME")), "Computer" }, roots);
        }

        [Fact]
        public void Attributes_ComeFromTheFileSystem()
        {
            var browser = new ShellBrowser(Path.Combine(folder, "sub1"));
            Assert.True(browser.IsFolder);
            // sub1 holds the folder inner, so it has subfolders; sub2 is empty and reports none.
            Assert.True(browser.HasSubFolders);
            Assert.True(browser.CanRename());
            browser = new ShellBrowser(Path.Combine(folder, "sub2"));
            Assert.False(browser.HasSubFolders);
            // ObjectName picks another item in the same folder as sub2, so the constructor's path
            // selects an item inside its parent folder.
            browser.ObjectName = ".hidden";
            Assert.True(browser.IsHidden());
            Assert.False(browser.IsFolder);
            browser.ObjectName = "link.txt";
            Assert.True(browser.IsLink());
            browser.ObjectName = "a.txt";
            Assert.False(browser.IsLink() || browser.IsHidden());
            // with only file-system objects shown, a file is still no folder
            browser.FileSystemOnly = true;
            Assert.False(browser.IsFolder);
            // a name the folder lacks throws and leaves the browser on no item, not on the walk's last
            Assert.Throws<FileNotFoundException>(() => browser.ObjectName = "missing.png");
            Assert.Equal("", browser.ObjectName);
        }

        [Fact]
        public void Columns_GiveNameSizeTypeAndDate()
        {
            var browser = new ShellBrowser(Path.Combine(folder, "b.log"));
            Assert.Equal(new[] { "Name", "Size", "Type", "Date modified" }, Enumerable.Range(0, 4).Select(i => browser.GetColumnText(i, true)));
            // The 3000-byte file reads "3 KB"; the type column is the upper-case extension
            // followed by " File".
            Assert.Equal(new[] { "b.log", "3 KB", "LOG File" }, Enumerable.Range(0, 3).Select(i => browser.GetColumnText(i, false)));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d$", browser.GetColumnText(3, false));
            // the last change is the last write, not the last access
            File.SetLastWriteTime(Path.Combine(folder, "b.log"), new DateTime(2026, 12, 13, 23, 14, 22));
            // The access time is set later than the write time, so the two differ and the assert
            // shows which one GetLastChangeDate reads.
            File.SetLastAccessTime(Path.Combine(folder, "b.log"), new DateTime(2026, 12, 13, 23, 15, 1));
            Assert.Equal(new DateTime(2026, 12, 13, 23, 14, 22), browser.GetLastChangeDate());
            // Column 4 has an empty header, and further down it gives a width of 0 as well.
            Assert.Equal(string.Empty, browser.GetColumnText(4, true));

            object value;
            Assert.Equal("3 KB", browser.GetColumnText(SHCOLUMNID.ShellColumnSize, false, out value));
            // The out value carries the raw byte count as a ulong, next to the formatted text.
            Assert.Equal(3000UL, value);

            int width;
            Assert.Equal(HorizontalAlignment.Right, browser.GetColumnInfo(1, out width));
            Assert.True(width > 0);
            browser.GetColumnInfo(4, out width);
            Assert.Equal(0, width);
            Assert.True(browser.IsColumnAvailable(1));
            // a browser on no folder has no columns
            Assert.False(new ShellBrowser().IsColumnAvailable(1));
        }
    }
}
