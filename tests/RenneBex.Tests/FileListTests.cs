/*
 * Each test makes a fresh temp folder and a shown form holding one FileList, and installs a
 * queue-backed synchronization context; Dispose restores the previous context and deletes the
 * folder. Search runs start the list's background search and then call Pump, which runs the form's
 * messages and the queued callbacks on the test thread until a flag set by a handler turns true,
 * so SearchCompleted and progress handlers have run before the asserts. Other tests call the
 * matcher and the Add, Remove and Clear members directly and check the counts and byte totals the
 * list keeps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// FileList searches over a folder the test makes: a.txt (5 bytes), big.txt (2000), .hidden.txt, pic.PNG,
    /// sub/b.txt (3) and sub/deep/c.log (4). The search's BackgroundWorker posts its events to the context of
    /// the test thread, run by Pump as a message loop would (Mono's WindowsFormsSynchronizationContext posts
    /// to whichever thread first made a control, which under xunit need not be this one).
    /// </summary>
    [Collection("WinForms")]
    public class FileListTests : IDisposable
    {
        /// <summary>
        /// Post only queues the callback; nothing runs until Pump drains the queue, so posted
        /// events run on the test thread in the order they were posted.
        /// </summary>
        private class PumpContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));
        }

        /// <summary>
        /// A new GUID per instance gives each test its own folder; the "N" format leaves out dashes
        /// and braces.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured by a field initializer, before the constructor replaces the context, so Dispose
        /// can put back whatever was current before.
        /// </summary>
        private readonly SynchronizationContext oldContext = SynchronizationContext.Current;
        private readonly PumpContext context = new PumpContext();
        private readonly Form form = new Form();
        private readonly FileList list = new FileList { Dock = DockStyle.Fill };

        /// <summary>
        /// Sizes set here feed the totals checked below: a.txt 5, big.txt 2000, sub/b.txt 3 and
        /// sub/deep/c.log 4 bytes, plus .hidden.txt at 1 and pic.PNG at 3.
        /// </summary>
        public FileListTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub", "deep"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
            File.WriteAllBytes(Path.Combine(folder, "big.txt"), new byte[2000]);
            File.WriteAllText(Path.Combine(folder, ".hidden.txt"), "h");
            File.WriteAllText(Path.Combine(folder, "pic.PNG"), "png");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "abc");
            File.WriteAllText(Path.Combine(folder, "sub", "deep", "c.log"), "deep");
            SynchronizationContext.SetSynchronizationContext(context);
            form.Controls.Add(list);
            form.Show();
        }

        /// <summary>
        /// The form is disposed before the context is restored and the folder is deleted
        /// recursively with everything the tests added.
        /// </summary>
        public void Dispose()
        {
            form.Dispose();
            SynchronizationContext.SetSynchronizationContext(oldContext);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Waits at most 20 seconds and does not throw on timeout, so each caller asserts on its
        /// own flag afterwards; each round runs pending window messages, then every queued
        /// callback, then sleeps 5 ms.
        /// </summary>
        private void Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                // The loop also runs callbacks queued by earlier callbacks in the same round,
                // since it reads until the queue is empty.
                while (context.Posted.TryDequeue(out Action posted))
                    posted();
                Thread.Sleep(5);
            }
        }

        /// <summary>Runs one search to its end and gives the found paths relative to the folder, sorted.</summary>
        private string[] Search(SearchCompletedEventArgs[] completed = null)
        {
            // The handler is removed after the wait, so repeated Search calls do not stack
            // handlers, and Clear first makes the items come only from this run.
            SearchCompletedEventArgs result = null;
            EventHandler<SearchCompletedEventArgs> done = (s, e) => result = e;
            list.Clear();
            list.SearchCompleted += done;
            list.Search(new[] { folder });
            Pump(() => result != null);
            list.SearchCompleted -= done;
            Assert.NotNull(result);
            if (completed != null)
                completed[0] = result;
            // Substring drops the folder and its separator, so folder/sub/b.txt becomes
            // "sub/b.txt"; ordinal order puts "." and uppercase names before lowercase ones.
            return list.Items.Cast<FileListItem>().Select(i => i.Path.Substring(folder.Length + 1)).OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Only .txt files reach the matcher; the 300 ms sleep per file keeps the search running
        /// long enough for at least one progress event to be posted.
        /// </summary>
        [Fact]
        public void Search_FillsTheList_RaisingMatchProgressAndCompleted()
        {
            var asked = new List<string>();
            int progress = 0;
            // the matcher runs on the search thread; a slow handler lets progress be reported on the way
            list.SearchFileMatches += (s, e) => { lock (asked) asked.Add(Path.GetFileName(e.File)); Thread.Sleep(300); };
            list.SearchProgressChanged += (s, e) => progress++;
            list.SearchOptions.Filter = "*.txt";
            var completed = new SearchCompletedEventArgs[1];

            Assert.Equal(new[] { "a.txt", "big.txt", "sub/b.txt" }, Search(completed));
            Assert.False(completed[0].Cancelled);
            Assert.Null(completed[0].Error);
            Assert.True(progress > 0);
            // the hidden file is put to the matcher, which turns it down
            Assert.Equal(new[] { ".hidden.txt", "a.txt", "b.txt", "big.txt" }, asked.OrderBy(n => n, StringComparer.Ordinal));
            // Three listed files: 5 + 2000 + 3 = 2008 bytes; the hidden file counts in neither
            // total.
            Assert.Equal(3, list.TotalFileCount);
            Assert.Equal(2008, list.TotalFileSize);
        }

        [Fact]
        public void SearchOptions_ChooseByNameRegexDepthHiddenSizeAndDate()
        {
            SearchOptions options = list.SearchOptions;
            // The pattern needs a or b followed directly by a dot, so big.txt fails at its second
            // character and only a.txt and sub/b.txt match.
            options.RegexPattern = @"^[ab]\.";
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Search());
            // the pattern stays when the case rule changes, and goes with a copy
            options.FilterIgnoreCase = false;
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Search());
            Assert.False(new SearchOptions(options).FilterMatches("big.txt"));
            options.FilterIgnoreCase = true;
            // brackets, parentheses and plus in a filter are the characters themselves
            options.Filter = "c(1)+[2]*.txt";
            Assert.True(options.FilterMatches("c(1)+[2] copy.txt"));
            // "c12.txt" fails because the parentheses, plus sign and brackets must appear
            // literally, with "*" the only wildcard here.
            Assert.False(options.FilterMatches("c12.txt"));

            options.Filter = "*";
            options.RecursiveSearch = false;
            // Without recursion only the top level is listed, and the folder "sub" comes back as
            // an item of its own.
            Assert.Equal(new[] { "a.txt", "big.txt", "pic.PNG", "sub" }, Search());
            options.IncludeHidden = true;
            Assert.Contains(".hidden.txt", Search());

            options.RecursiveSearch = true;
            options.IncludeHidden = false;
            options.FilesOnly = true;
            options.MinFileSize = 4;
            options.MaxFileSize = 1000;
            // Traced with bounds 4 and 1000: a.txt (5) and c.log (4) pass, so the lower bound is
            // inclusive; b.txt and pic.PNG (3) fall below, big.txt (2000) above, and .hidden.txt
            // is excluded as hidden.
            Assert.Equal(new[] { "a.txt", "sub/deep/c.log" }, Search());

            options.MinFileSize = 0;
            options.MaxFileSize = 0;
            File.SetLastWriteTime(Path.Combine(folder, "pic.PNG"), new DateTime(2001, 6, 1));
            options.LastWriteInterval = new DateTimeInterval(new DateTime(2000, 1, 1), new DateTime(2002, 1, 1));
            // With both size bounds 0, the 3-byte pic.PNG is still found, so zero bounds do not
            // exclude it; the other files were just written and fall outside the interval.
            Assert.Equal(new[] { "pic.PNG" }, Search());
            options.LastWriteInterval = new DateTimeInterval(new DateTime(2002, 1, 1), true);
            Assert.DoesNotContain("pic.PNG", Search());
            // FileMatches goes by the options it is given, not by the list's own
            var other = new SearchOptions { LastWriteInterval = new DateTimeInterval(new DateTime(2000, 1, 1), new DateTime(2002, 1, 1)) };
            Assert.True(list.FileMatches(other, Path.Combine(folder, "pic.PNG")));
        }

        [Fact]
        public void SearchCancel_StopsARunningSearch()
        {
            // Forty extra files at 50 ms each in the matcher make the full run take seconds,
            // leaving time to cancel after the first progress event.
            for (int i = 0; i < 40; i++)
                File.WriteAllText(Path.Combine(folder, "sub", "f" + i + ".dat"), "x");
            list.SearchFileMatches += (s, e) => Thread.Sleep(50);
            SearchCompletedEventArgs result = null;
            int progress = 0;
            list.SearchCompleted += (s, e) => result = e;
            list.SearchProgressChanged += (s, e) => progress++;

            list.Search(folder);
            Pump(() => progress > 0);
            list.SearchCancel();
            Pump(() => result != null);

            Assert.True(result.Cancelled);
            // A count between 1 and 40 shows the search stopped partway, after listing some files
            // but not all of the folder's more than forty.
            Assert.InRange(list.TotalFileCount, 1, 40);
        }

        [Fact]
        public void MissingFolders_AreSkippedOrThrown_AndMatcherErrorsRaiseSearchExceptionOccurred()
        {
            string missing = Path.Combine(folder, "missing");
            Assert.Throws<ArgumentException>(() => list.Search(missing));
            // Both calls throw before any search starts when a folder is missing, the second for
            // the array overload with these flag values.
            Assert.Throws<ArgumentException>(() => list.Search(new[] { missing, folder }, false, true));

            list.SearchOptions.Filter = "*.log";
            SearchCompletedEventArgs result = null;
            list.SearchCompleted += (s, e) => result = e;
            list.Search(new[] { missing, folder });
            Pump(() => result != null);
            // The plain array overload skips the missing folder; the "*.log" filter leaves only
            // sub/deep/c.log, so one file is found.
            Assert.Equal(1, list.TotalFileCount);

            // an error while an item is searched goes to SearchExceptionOccurred; made permanent, it ends the search
            var error = new InvalidOperationException("unreadable");
            SearchExceptionEventArgs raised = null;
            list.SearchFileMatches += (s, e) => throw error;
            list.SearchExceptionOccurred += (s, e) => { raised = e; e.ExceptionPermanent = true; };
            result = null;
            // The "*.log" filter is still set, so c.log is the only file put to the throwing
            // matcher, which is why CurrentFile names it.
            list.Search(folder);
            Pump(() => result != null);
            Assert.Same(error, raised.Exception);
            Assert.Equal(Path.Combine(folder, "sub", "deep", "c.log"), raised.CurrentFile);
            Assert.Same(error, result.Error);
        }

        [Fact]
        public void AddRemoveClear_KeepTheListAndItsTotals()
        {
            string a = Path.Combine(folder, "a.txt"), big = Path.Combine(folder, "big.txt");
            list.Add(a);
            list.AddStrings(new[] { big, Path.Combine(folder, "sub", "b.txt"), Path.Combine(folder, "sub") });
            Assert.Equal(4, list.TotalFileCount);
            // Four entries but 2008 bytes: the three files give 5 + 2000 + 3 and the folder "sub"
            // adds nothing to the size.
            Assert.Equal(2008, list.TotalFileSize);

            Assert.Equal(big, list.Remove(big).Path);
            Assert.Null(list.Remove(big));
            Assert.Equal(3, list.TotalFileCount);
            // Remove hands back the removed item and null when the path is no longer present; the
            // totals drop to 3 entries and 5 + 3 = 8 bytes.
            Assert.Equal(8, list.TotalFileSize);

            list.Clear();
            Assert.Equal(0, list.TotalFileCount);
            Assert.Equal(0, list.TotalFileSize);

            // with duplicates off, paths the AddItem handler turned down can be added later
            list.AllowDuplicates = false;
            EventHandler<AddFileItemEventArgs> veto = (s, e) => e.CanAdd = false;
            list.AddItem += veto;
            list.Add(a);
            list.AddStrings(new[] { big });
            list.AddItem -= veto;
            list.Add(a);
            list.AddStrings(new[] { big });
            // The vetoed adds left no trace, so once the handler is removed both paths go in and
            // the list holds two items.
            Assert.Equal(2, list.Items.Count);
        }
    }
}
