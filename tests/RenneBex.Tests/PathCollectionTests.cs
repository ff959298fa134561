/*
 * Checks PathCollection's static path rules and its folder measurement on a Unix file system.
 * SamePath and IsSubPathOf are tried on literal paths. Remove is shown to match entries the way
 * SamePath does, while a clone keeps its own copy. GetFolderSize runs both synchronously and with
 * a callback, over a temporary tree holding a 5 GiB file and two symlinks made through libc.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace RenneBex.Tests
{
    public class PathCollectionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        [DllImport("libc")]
        private static extern int symlink(string target, string path);

        public PathCollectionTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void SamePath_IgnoresTrailingSeparatorAndStar_ButNotAPrefix()
        {
            Assert.True(PathCollection.SamePath("/tmp/a", "/tmp/a/"));
            Assert.True(PathCollection.SamePath("/tmp/a/", "/tmp/a"));
            Assert.True(PathCollection.SamePath("/tmp/a/*", "/tmp/a/"));
            // A shared string prefix is not enough: /tmp/ab is a different folder from /tmp/a.
            Assert.False(PathCollection.SamePath("/tmp/a", "/tmp/ab"));
            Assert.True(PathCollection.SamePath("/tmp/~a", "/tmp/~a"));
        }

        [Fact]
        public void Remove_FindsThePathAsSamePathDoes_AndAClone_KeepsItsOwnPaths()
        {
            var paths = new PathCollection(new[] { "/tmp/a", "/tmp/b" });
            var clone = paths.Clone();
            Assert.True(paths.Remove("/tmp/a/"));
            Assert.False(paths.Contains("/tmp/a"));
            Assert.False(paths.Remove("/tmp/a"));
            Assert.Equal(new[] { "/tmp/a", "/tmp/b" }, clone);
        }

        [Fact]
        public void IsSubPathOf_NeedsAWholeFolderBelow()
        {
            Assert.True(PathCollection.IsSubPathOf("/tmp/a", "/tmp/a/b"));
            Assert.True(PathCollection.IsSubPathOf("/tmp/a/*", "/tmp/a/b"));
            Assert.True(PathCollection.IsSubPathOf("/", "/tmp"));
            Assert.False(PathCollection.IsSubPathOf("/tmp/a", "/tmp/ab"));
            // The same folder with a trailing separator adds no folder level, so it does not count
            // as below.
            Assert.False(PathCollection.IsSubPathOf("/tmp/a", "/tmp/a/"));
        }

        [Fact]
        public void GetFolderSize_CountsFilesAndFolders_SkipsLinks_AndReadsSizesOver4GB()
        {
            Directory.CreateDirectory(Path.Combine(folder, "d1", "d2"));
            Directory.CreateDirectory(Path.Combine(folder, "empty"));
            File.WriteAllText(Path.Combine(folder, "d1", "x"), "abc");
            File.WriteAllText(Path.Combine(folder, "d1", "d2", "y"), "12345");
            File.WriteAllText(Path.Combine(folder, ".h"), "h");
            using (var big = new FileStream(Path.Combine(folder, "big"), FileMode.Create))
                big.SetLength(5L << 30);
            symlink(folder, Path.Combine(folder, "d1", "loop"));
            symlink(Path.Combine(folder, "d1", "x"), Path.Combine(folder, "xlink"));

            int files, folders;
            // Sizes: 5 GiB plus x (3), y (5) and .h (1) give 5 GiB + 9; the links add nothing, and
            // the loop link is not followed. Files are big, x, y and .h; folders are the root, d1,
            // d2 and empty.
            Assert.Equal((5L << 30) + 9, PathCollection.GetFolderSize(folder, out files, out folders));
            Assert.Equal(4, files);
            Assert.Equal(4, folders);
            Assert.Equal(0, PathCollection.GetFolderSize(Path.Combine(folder, "missing"), out files, out folders));
            // A missing folder measures 0 bytes yet still counts itself as one folder.
            Assert.Equal(1, folders);

            // the callback form measures on a pool thread and hands the state back
            long size = -1;
            object back = null;
            var done = new ManualResetEvent(false);
            PathCollection.GetFolderSize(Path.Combine(folder, "d1"), (p, s, f, d, state) => { size = s; files = f; folders = d; back = state; done.Set(); }, "state");
            Assert.True(done.WaitOne(10000));
            // d1 holds x (3) and d2/y (5): 8 bytes and two files, with d1 and d2 as the folders
            // and the loop link skipped.
            Assert.Equal(8, size);
            Assert.Equal(2, files);
            Assert.Equal(2, folders);
            Assert.Equal("state", back);
        }
    }
}
