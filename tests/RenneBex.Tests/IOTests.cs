/*
 * Creates a uniquely named temp folder and an empty file through the RenneBex.IO Path, Directory
 * and File types. It checks that both exist and that the folder lists exactly that file. Then it
 * deletes the folder recursively and checks that the file is gone.
 */
using System;
using RenneBex.IO;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// Without AlphaFS the IO wrappers hand on to System.IO.
    /// </summary>
    public class IOTests
    {
        [Fact]
        public void FileAndDirectoryWrappers_WorkOnTheFileSystem()
        {
            // Only the temp root comes from System.IO.Path; the unqualified Path, Directory and
            // File resolve to RenneBex.IO, since System.IO is not imported.
            string folder = Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "a.txt");
            File.Create(file).Dispose();

            Assert.True(Directory.Exists(folder));
            Assert.True(File.Exists(file));
            // The listing must give the full path, exactly as it was built.
            Assert.Equal(new[] { file }, Directory.GetFiles(folder));

            Directory.Delete(folder, true);
            Assert.False(File.Exists(file));
        }
    }
}
