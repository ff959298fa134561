using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using RenneBex.IO;
using Directory = RenneBex.IO.Directory;
using File = RenneBex.IO.File;
using Path = RenneBex.IO.Path;
using FileAttributes = System.IO.FileAttributes;

using static RenneBex.ShellApi;

namespace RenneBex
{
    /// <summary>
    /// Provides functionality for searching the filesystem for files and folders that match certain criteria.<br />
    /// </summary>
    /// <remarks>
    /// Uses a <see cref="BackgroundWorker" /> component as a substitute for our own Thread class and manipulates our private Queue to Enqueue
    /// new Items found and Dequeue them on another thread then within the FileList class.  The search goes through all files then folders in a folder getting searched.
    /// </remarks>
    internal class FileSearcher
    {
        //* Fields *//

        private Queue<FoundItem> m_QueueOfPathsFound = new Queue<FoundItem>();

        private readonly SearchOptions m_SearchOptions;
        private readonly string[] m_SearchPaths;

        private readonly BackgroundWorker m_SearchWorker;
        private readonly IFileMatcher m_FileMatcher;

        private bool m_ShowErrors;

        private readonly byte m_DirectoryEstimationDepth;

        /// <summary>
        /// Dequeues all Items found and available to the parameter list.
        /// </summary>
        protected internal void DequeueAllFilesAvailableTo(FileList fileList)
        {
            // Items are copied out under the lock and handed to the list after it is released, so
            // the search thread is never blocked while the file list adds them.
            List<FoundItem> foundPathsList = new List<FoundItem>();

            lock (m_QueueOfPathsFound )
                while (m_QueueOfPathsFound.Count > 0)	foundPathsList.Add(m_QueueOfPathsFound.Dequeue());				//dequeue the current queue and point it to a new list.

            // An empty pass skips the call to AddMatches, so a timer that polls often costs
            // nothing when no new matches exist.
            if (foundPathsList.Count == 0)	return;											//do nothing if no paths were found

            fileList.UpdateFromDequeue(foundPathsList.ToArray());
        }

        ///<summary>Clears the queue of all Items that are awaiting to be searched.</summary>
        protected internal void ClearQueueOfFoundFiles()
        {
            lock (m_QueueOfPathsFound )		//lock on m_QueueOfPathsFound because there might currently be a thread working with it
                m_QueueOfPathsFound.Clear();
        }

        /// <summary>
        /// Initializes a new instance of the FileSearcher class with the specified search criteria.
        /// </summary>
        /// <param name="p_SearchOptions">
        /// An object defining the different search options.
        /// </param>
        /// <param name="p_SearchPaths">
        /// The folders to search.
        /// </param>
        /// <param name="p_SearchWorker">
        /// The BackgroundWorker component to use for the asynchronous search.
        /// </param>
        /// <param name="p_FileMatcher">
        /// The matching engine to use.
        /// </param>
        public FileSearcher(SearchOptions p_SearchOptions, string[] p_SearchPaths, BackgroundWorker p_SearchWorker, IFileMatcher p_FileMatcher)
            : this(p_SearchOptions, p_SearchPaths, p_SearchWorker, p_FileMatcher, 0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the FileSearcher class with the specified search criteria.
        /// </summary>
        /// <param name="p_SearchOptions">
        /// An object defining the different search options.
        /// </param>
        /// <param name="p_SearchPaths">
        /// The folders to search.
        /// </param>
        /// <param name="p_SearchWorker">
        /// The BackgroundWorker component to use for the asynchronous search.
        /// </param>
        /// <param name="p_FileMatcher">
        /// The matching engine to use.
        /// </param>
        /// <param name="p_DirectoryEstimationDepth">
        /// The directory depth to estimate the amount of folders to search in.
        /// </param>
        public FileSearcher(SearchOptions p_SearchOptions, string[] p_SearchPaths, BackgroundWorker p_SearchWorker, IFileMatcher p_FileMatcher, byte p_DirectoryEstimationDepth)
        {
            m_SearchPaths = p_SearchPaths;
            m_SearchOptions = p_SearchOptions;
            m_SearchWorker = p_SearchWorker;
            m_FileMatcher = p_FileMatcher;
            
            m_DirectoryEstimationDepth = p_DirectoryEstimationDepth;

            // The handler is attached once per instance, so reusing one worker for a second
            // FileSearcher would run both searches on that worker.
            m_SearchWorker.DoWork += DoSearchWork;
        }

        ///<summary>
        ///Starts asynchronous search work on a separate thread.
        ///</summary>
        public void Start()	{	m_SearchWorker.RunWorkerAsync();	}

        ///<summary>
        ///Cancels a pending asynchronous query.
        ///</summary>
        public void Cancel() { m_SearchWorker.CancelAsync(); }

        /// <summary>
        /// Calculates an approximation of the amount of all items to search in the folder.
        /// </summary>
        /// <param name="p_Paths">
        /// Names of all items from the tree node to search in.
        /// </param>
        /// <param name="p_Level">
        /// The depth to estimate on.
        /// </param>
        /// <returns>
        /// An estimated count of all found items on this level.
        /// </returns>
        internal int EstimationCountDirectories(string[] p_Paths, int p_Level)
        {
            int rCount = 0;

            try
            {
                // Level 0 counts the given paths themselves; with depth 2, the result is the
                // number of grandchild folders under all search paths.
                if (p_Level == 0)
                    return p_Paths.Length;

                foreach (string Path1 in p_Paths)
                {
                    // Any folder that cannot be listed aborts the rest of this loop through the
                    // catch, so the estimate comes out low, never high.
                    string[] directoryPaths = Directory.GetDirectories(Path1);

                    rCount += EstimationCountDirectories(directoryPaths, p_Level - 1);
                }
            }
            catch (Exception)
            {
                //Silently ignore
            }

            return rCount;
        }

        /// <summary>
        /// Performs the search on the thread of the BackgroundWorker component.
        /// </summary>
        protected internal void DoSearchWork(Object sender, DoWorkEventArgs args)
        {

            int Progress = 0;
            int SearchedFilesCount = 0;
            long LastUIUpdate = 400;
            List<KeyValuePair<int, string>> SubDirectoryPaths = new List<KeyValuePair<int, string>>();

            //object used for cancellation, m_SearchWorker;
            BackgroundWorker worker = sender as BackgroundWorker;

            // Matches left over from an earlier run are dropped before the new search starts, so
            // the list never receives stale items.
            ClearQueueOfFoundFiles();

            if (m_SearchPaths.Length == 0 )
                return;


            /////////////////// Level Depths //////////////////////////////////
            int EstimatedTotalSearchCount = 0;

            if (0 < m_DirectoryEstimationDepth)
            {
                // Depths of 4 or more are never estimated, which leaves the total at zero and
                // progress reporting without a percentage.
                if (m_DirectoryEstimationDepth < 4)
                    EstimatedTotalSearchCount = EstimationCountDirectories(m_SearchPaths, m_DirectoryEstimationDepth);
            }
            //////////////////////////////////////////////////////////////////


            long LastProgressUpdateTime = Environment.TickCount + (LastUIUpdate / 2);
            bool CancellationPending = false;
            string[] SearchPaths = m_SearchPaths;

            for (int Index1 = 0; Index1 < SearchPaths.Length; Index1++)
            {
                string Path1 = SearchPaths[Index1];
                // Each root starts at level 0; the level later decides whether a folder counts
                // toward the estimated progress.
                SubDirectoryPaths.Add(new KeyValuePair<int, string>(0, PathCollection.IncludeTrailingPathDelimiter(Path1)));
            }

            // Cancellation is checked only between entries, so a folder with many entries still
            // finishes its current entry before stopping.
            while (SubDirectoryPaths.Count > 0 && !CancellationPending)
            {
                string CurrentFullPath = null;

                try
                {
                    KeyValuePair<int, string> DirectoryPath = SubDirectoryPaths[0];
                    // Subfolders are inserted at the front, so the list behaves as a stack and the
                    // search goes depth-first.
                    SubDirectoryPaths.RemoveAt(0);
                    int Level = DirectoryPath.Key;
                    string CurrentPath;

                    CurrentPath = DirectoryPath.Value;
                    // Only folders near enough to the roots to be counted by the estimate advance
                    // Progress, so Progress and the total use the same units.
                    if (Level - 1 <= m_DirectoryEstimationDepth)
                        Progress++;

                    IntPtr FFileHandle = NativeMethods.FindFirstFileW(PathCollection.IncludeTrailingPathDelimiter(CurrentPath) + "*", out WIN32_FIND_DATA FFile);

                    // -1 is INVALID_HANDLE_VALUE; an empty or unreadable folder skips the loop
                    // without raising an error.
                    if (FFileHandle != new IntPtr(-1))
                    {
                        try
                        {
                            #region Search one Path

                            do
                            {
                                if (FFile.cFileName.Equals("."))
                                    continue;
                                if (FFile.cFileName.Equals(".."))
                                    continue;

                                // Reparse points such as junctions and symbolic links are skipped,
                                // so a link back to an ancestor cannot make the search loop
                                // forever.
                                if ((FFile.dwFileAttributes & FileAttributes.ReparsePoint) > 0)
                                    continue;

                                // CurrentPath already ends with a delimiter, because both roots
                                // and queued subfolders are given one, so no separator is added
                                // here.
                                CurrentFullPath = CurrentPath + FFile.cFileName;

                                if (worker.CancellationPending)
                                {
                                    CancellationPending = true;
                                    break;
                                }

                                bool IsFolder = (FFile.dwFileAttributes & FileAttributes.Directory) > 0;

                                // The folder is queued before it is matched, so a folder that
                                // fails the filter is still searched inside.
                                if (m_SearchOptions.RecursiveSearch && IsFolder)
                                {
                                    DirectoryPath = new KeyValuePair<int, string>(1 + Level, PathCollection.IncludeTrailingPathDelimiter(CurrentFullPath));
                                    SubDirectoryPaths.Insert(0, DirectoryPath);
                                }

                                var CurrentFile = Path.GetFileName(CurrentFullPath);
                                var CurrentFolder = PathCollection.GetParentPathFromPath(CurrentFullPath);

                                // The two 32-bit halves are joined; masking the low part stops
                                // sign extension, e.g. high 1, low 0 gives 4294967296.
                                long FileSize = (long)FFile.nFileSizeHigh << 32 | (FFile.nFileSizeLow & 0xFFFFFFFFL);

                                try
                                {
                                    bool Succeeds = false;

                                    // The matcher reads the raw find data through the options
                                    // object, so it must be set before FilterMatches is called for
                                    // this entry.
                                    m_SearchOptions.CurrentItem = FFile;

                                    if (m_SearchOptions.FilterMatches(CurrentFile))
                                        Succeeds = m_FileMatcher.FileMatches(m_SearchOptions, CurrentFullPath);

                                    if (Succeeds)
                                    {
                                        lock (m_QueueOfPathsFound )		//any enqueue, dequeue or clear operation must lock the same object, preventing data corruption.
                                        {
                                            m_QueueOfPathsFound.Enqueue(new FoundItem(CurrentFullPath, IsFolder, FileSize));
                                        }

                                        SearchedFilesCount++;
                                    }
                                }
                                catch (System.IO.FileNotFoundException)
                                {
                                    //silently ignore files that were deleted while a search was in progress
                                }

                                // Reports are throttled to one per 400 ms; the first one comes
                                // after about 200 ms, because the start time was set half an
                                // interval ahead.
                                if (Environment.TickCount - LastProgressUpdateTime > LastUIUpdate)
                                {
                                    LastProgressUpdateTime = Environment.TickCount;

                                    SearchProgressChangedEventArgs ProgressChangedArgs;

                                    if (0 < m_DirectoryEstimationDepth)
                                    {
                                        if (0 != EstimatedTotalSearchCount)
                                        {
                                            // With 30 of 60 estimated folders visited this gives
                                            // 50; the estimate can undercount, so the result is
                                            // capped at 100.
                                            int progressPercentage = (int)(Progress * 100.0 / EstimatedTotalSearchCount);
                                            ProgressChangedArgs = new SearchProgressChangedEventArgs(
                                                CurrentFile, CurrentFolder, (progressPercentage > 100) ? 100 : progressPercentage);
                                        }
                                        else ProgressChangedArgs = new SearchProgressChangedEventArgs(CurrentFile, CurrentFolder);
                                    }
                                    else ProgressChangedArgs = new SearchProgressChangedEventArgs(CurrentFile, CurrentFolder);

                                    ProgressChangedArgs.MatchCount = SearchedFilesCount;
                                    worker.ReportProgress(0, ProgressChangedArgs);

                                    // MatchCount is the number of matches since the last report,
                                    // not a running total, so receivers have to add the counts up.
                                    SearchedFilesCount = 0;
                                }
                            } while (NativeMethods.FindNextFileW(FFileHandle, out FFile));

                            #endregion
                        }
                        finally
                        {
                            // The find handle is released even when cancellation breaks out of the
                            // loop or an exception is thrown.
                            NativeMethods.FindClose(FFileHandle);
                        }
                    }
                }
                catch (Exception exception)
                {
                    //search Error happened
                    SearchExceptionEventArgs EventArgs = new SearchExceptionEventArgs(exception, CurrentFullPath);
                    OnSearchExceptionOccurred(EventArgs);


                    // MessageBox.Show runs on the worker thread, so each error box stops the
                    // search until it is closed.
                    if (ShowErrors)
                    {
                        MessageBox.Show(exception.Message,
                                        exception.GetType().Name,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    }

                    // A handler sets ExceptionPermanent to end the whole search; otherwise the
                    // failing folder is skipped and the loop goes on.
                    if (EventArgs.ExceptionPermanent)
                        throw;
                }
            }

            // Setting Cancel lets RunWorkerCompleted report the search as cancelled rather than
            // finished.
            if (CancellationPending)
                args.Cancel = true;
        }


        ///<summary>
        ///Occurs when an exception is raised while searching.
        ///</summary>
        public event EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred;

        ///<summary>
        ///Raises the SearchExceptionOccurred event.
        ///</summary>
        ///<param name="p_EventArgs">A SearchExceptionEventArgs that contains the event data.</param>
        protected void OnSearchExceptionOccurred(SearchExceptionEventArgs p_EventArgs)
        {
            // The event returns quietly when it has no handlers, so an error with no subscribers
            // is not rethrown unless ExceptionPermanent was set.
            if (SearchExceptionOccurred == null)
                return;

            SearchExceptionOccurred(this, p_EventArgs);
        }


        ///<summary>
        ///Gets or sets a value indicating whether errors should be displayed in an alert box.
        ///</summary>
        public bool ShowErrors {
            get { return m_ShowErrors; }
            set { m_ShowErrors = value; }
        }

        /// <summary>
        /// The directory estimation depths passed by FileList.Search: none, or the deepest level
        /// that is still estimated.
        /// </summary>
        internal static class EstimationOption
        {
            internal const byte ReturnImmediately = 0;
            internal const byte PerformExactEstimation = 3;
        }

        internal struct FoundItem
        {
            public string Path;
            public bool IsFolder;
            public long FileSize;

            public FoundItem(string pPath, bool pIsFolder, long pFileSize)
            {
                Path = pPath;
                IsFolder = pIsFolder;
                FileSize = pFileSize;
            }
        }
    }
}
