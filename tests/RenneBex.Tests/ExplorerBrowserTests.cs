/*
 * Checks ExplorerBrowser's tree-and-list layout and the rules it keeps on its own, each test over
 * a fresh temporary folder holding sub/ and a.txt. The first test shows the control on a form and
 * expects a single SplitContainer. It then follows Path and GoUp through both the browser and the
 * ShellSystemList in its second panel. The other tests set CheckMode and View on a browser that is
 * never shown and read the folder flags. They also call the ICommDlgBrowser2 callbacks directly,
 * with and without an AddItem handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RenneBex.Com;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// ExplorerBrowser without Windows' own ExplorerBrowser (not here): its tree-and-list stand-in, and the rules it
    /// keeps itself, over a folder the test makes: sub/, a.txt.
    /// </summary>
    [Collection("WinForms")]
    public class ExplorerBrowserTests : IDisposable
    {
        /// <summary>
        /// xunit makes one instance per test, so each test gets its own folder name, removed with
        /// its contents in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ExplorerBrowserTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void Shown_StandsInWithTreeAndListAndFollowsPath()
        {
            var errors = new List<Exception>();
            // Exceptions raised in message handlers during DoEvents arrive here instead of ending
            // the run. They are asserted empty after showing and again after teardown.
            ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            var form = new Form();
            var browser = new ExplorerBrowser { Dock = DockStyle.Fill };
            int completed = 0;
            browser.NavigationComplete += (s, e) => completed++;
            try
            {
                form.Controls.Add(browser);
                form.Show();
                Application.DoEvents();
                Assert.Empty(errors);
                Assert.Single(browser.Controls.OfType<SplitContainer>());

                // the list under it has no view to show (class not registered): no NavigationComplete, no items
                browser.Path = Path.Combine(folder, "sub");
                // TrimEnd('/') lets the comparison pass whether or not the path carries a trailing
                // separator.
                Assert.Equal(Path.Combine(folder, "sub"), browser.Path.TrimEnd('/'));
                Assert.Equal(0, completed);
                Assert.Empty(browser.Items);
                // up moves the list under it too, which (having no view either) shows its folder's parent
                var list = browser.Controls.OfType<SplitContainer>().Single().Panel2.Controls.OfType<ShellSystemList>().Single();
                Assert.Equal(folder, list.Path.TrimEnd('/'));
                Assert.True(browser.GoUp());
                Assert.Equal(folder, browser.Path.TrimEnd('/'));
                Assert.Equal(Path.GetDirectoryName(folder), list.Path.TrimEnd('/'));
                browser.CheckMode = CheckMode.Checkboxes;
                Assert.Equal(CheckMode.Checkboxes, browser.CheckMode);
                Application.DoEvents();
            }
            finally
            {
                // Disposing the form disposes the browser with it; the handler stays attached
                // until then, so errors during teardown are caught too.
                form.Dispose();
                Application.ThreadException -= onError;
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void CheckModeAndView_FolderFlagsRules()
        {
            using (var browser = new ExplorerBrowser())
            {
                browser.CheckMode = CheckMode.Checkboxes;
                // The three modes map to flags: Checkboxes sets CheckSelect and AutoCheckSelect,
                // AutoSelect sets only AutoCheckSelect, and None sets neither.
                Assert.Equal(FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect,
                    browser.ViewFolderFlags & (FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect));
                // checkboxes can't be clicked in SmallIcon: the view takes them down to AutoSelect, and so does the setter
                browser.View = FolderViewMode.SmallIcon;
                Assert.Equal(CheckMode.AutoSelect, browser.CheckMode);
                Assert.Equal(FolderFlags.AutoCheckSelect, browser.ViewFolderFlags & (FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect));
                browser.CheckMode = CheckMode.Checkboxes;
                Assert.Equal(CheckMode.AutoSelect, browser.CheckMode);
                browser.CheckMode = CheckMode.None;
                Assert.Equal((FolderFlags)0, browser.ViewFolderFlags & (FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect));
                // changes during an update block are dropped
                browser.BeginUpdate();
                browser.CheckMode = CheckMode.AutoSelect;
                browser.EndUpdate();
                // The AutoSelect set inside the block is gone after EndUpdate, so the mode is
                // still the None set before it.
                Assert.Equal(CheckMode.None, browser.CheckMode);
            }
        }

        [Fact]
        public void ViewCallbacks_AskIncludeObjectOnlyWhenSomethingCanExclude()
        {
            using (var browser = new ExplorerBrowser())
            {
                var view = (ICommDlgBrowser2)browser;
                browser.FolderIdList = new ItemIdList(folder);
                uint flags = 0;
                view.GetViewFlags(ref flags);
                // With no AddItem handler, the browser reports both the 8 and the 16 bits.
                Assert.Equal(8u | 16u, flags);

                var asked = new List<string>();
                browser.AddItem += (s, e) =>
                {
                    asked.Add(e.Item.FullPath);
                    e.CanAdd = e.Item.FullPath.EndsWith("sub");
                };
                flags = 0;
                view.GetViewFlags(ref flags);
                // Once a handler that can refuse items exists, the 16 bit is cleared and only 8
                // remains.
                Assert.Equal(8u, flags);

                using (var sub = new ItemIdList(Path.Combine(folder, "sub")).LastPart())
                using (var file = new ItemIdList(Path.Combine(folder, "a.txt")).LastPart())
                {
                    // IncludeObject follows the COM convention: 0 (S_OK) shows the item and 1
                    // (S_FALSE) hides it. The handler's CanAdd is true only for the path ending in
                    // sub, so the file gets 1.
                    Assert.Equal(0, view.IncludeObject(IntPtr.Zero, sub.IdList));
                    Assert.Equal(1, view.IncludeObject(IntPtr.Zero, file.IdList));
                }
                // The handler sees full paths, built from the browser's folder and the single-part
                // id lists, in call order.
                Assert.Equal(new[] { Path.Combine(folder, "sub"), Path.Combine(folder, "a.txt") }, asked);
            }
        }
    }
}
