/*
 * Tests a system list that hosts the Windows shell view, which this shell layer lacks (class not
 * registered), over a temp folder with sub/, sub2/, a.txt, b.png and .hid.png. One test shows that
 * asking for sub/ falls back to the parent without events, items or unhandled UI exceptions. One
 * calls the list's ICommDlgBrowser.IncludeObject for each child and checks the filters and the
 * AddItem event that together decide which items are kept. The last runs show, insert, move and
 * hide against a native column manager built by hand in ColumnView.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RenneBex.Com;
using Xunit;

namespace RenneBex.Tests
{
    /// <summary>
    /// ShellSystemList hosts Windows' own shell view, which the stand-in does not have (class not registered), over
    /// a folder the test makes: sub/, sub2/, a.txt, b.png, .hid.png. Its columns run against a column manager the
    /// test holds.
    /// </summary>
    [Collection("WinForms")]
    public class ShellSystemListTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ShellSystemListTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            Directory.CreateDirectory(Path.Combine(folder, "sub2"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b.png"), "b");
            File.WriteAllText(Path.Combine(folder, ".hid.png"), "h");
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void WithoutWindowsView_ListFallsBackToTheParentAndKeepsRunning()
        {
            // UI-thread exceptions are collected rather than lost, and checked only after the
            // handler is removed in finally.
            var errors = new List<Exception>();
            ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            var form = new Form();
            var list = new ShellSystemList { Dock = DockStyle.Fill };
            // Counts of BeforeFullRefresh and PathChanged raised while the path is set.
            int refreshes = 0, pathChanges = 0;
            list.BeforeFullRefresh += (s, e) => refreshes++;
            list.PathChanged += (s, e) => pathChanges++;
            try
            {
                form.Controls.Add(list);
                form.Show();
                Application.DoEvents();

                // CreateViewObject answers "class not registered": the Location_Unavailable branch goes to the parent
                list.Path = Path.Combine(folder, "sub");
                Application.DoEvents();

                // The path may carry a trailing '/', so it is trimmed before it is compared with
                // the parent folder.
                Assert.Equal(folder, list.Path.TrimEnd('/'));
                // At least two refreshes are expected around the request for sub and the
                // fall-back.
                Assert.True(refreshes >= 2);
                // The fall-back does not raise PathChanged at all.
                Assert.Equal(0, pathChanges);
                Assert.Null(list.ShellView);
                Assert.Empty(list.Items);
                Assert.Null(list.GetShellItem(0));
            }
            finally
            {
                form.Dispose();
                Application.ThreadException -= onError;
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void IncludeObject_FilterFirstThenAddItem_KeepsAbsoluteItems()
        {
            // The list is never shown; only its folder, content filter and AddItem handler take
            // part.
            using (var list = new ShellSystemList())
            {
                list.FolderIdList = new ItemIdList(folder);
                list.ContentFilter.ShowHidden = false;
                list.ContentFilter.FilePatternFilter = "*.png";
                var asked = new List<string>();
                // Records every item AddItem is asked about and turns away the one captioned sub2.
                list.AddItem += (s, e) =>
                {
                    asked.Add(e.Item.FullPath);
                    e.CanAdd = e.Item.Caption != "sub2";
                };

                var answers = new Dictionary<string, int>();
                // Each child's id list is cut to its last part, relative to the folder, as a shell
                // view would pass it to IncludeObject.
                foreach (string name in new[] { "sub", "sub2", "a.txt", "b.png", ".hid.png" })
                    using (var child = new ItemIdList(Path.Combine(folder, name)).LastPart())
                        answers[name] = ((ICommDlgBrowser)list).IncludeObject(IntPtr.Zero, child.IdList);

                // folders pass the file pattern; a.txt fails it, .hid.png is hidden; AddItem turns sub2 away
                Assert.Equal(new[] { 0, 1, 1, 0, 1 }, new[] { "sub", "sub2", "a.txt", "b.png", ".hid.png" }.Select(n => answers[n]));
                // AddItem is only asked about items that passed the hidden and pattern filters, so
                // a.txt and .hid.png never reach it.
                Assert.Equal(new[] { "sub", "sub2", "b.png" }.Select(n => Path.Combine(folder, n)), asked);
                // Kept items carry absolute paths, and sub2 is missing because AddItem set CanAdd
                // to false.
                Assert.Equal(new[] { "sub", "b.png" }.Select(n => Path.Combine(folder, n)), list.Items.Select(i => i.FullPath));
                // Kept items are numbered from 0 in the order they were added.
                Assert.Equal(new[] { 0, 1 }, list.Items.Select(i => i.Index));
            }
        }

        [Fact]
        public void Columns_ShowInsertMoveAndHide_KeepTheViewOrder()
        {
            var view = new ColumnView();
            // With false the collection covers only the view's visible columns and may change
            // them; with true (below) it covers all columns and refuses changes.
            var columns = new ShellViewColumns(view, false);
            // Captions come from the column manager's names for the visible keys Name and Date.
            Assert.Equal(new[] { "Name", "Date modified" }, columns.Select(c => c.Caption));

            // Type goes behind its nearest visible predecessor in the full order (Name), not at the end
            Assert.True(columns.Show(SHCOLUMNID.ShellColumnType));
            Assert.Equal(new[] { Name, Type, Date }, view.Visible);
            // An index past the end appends: 99 puts Size last.
            columns.Insert(99, SHCOLUMNID.ShellColumnSize);
            Assert.Equal(new[] { Name, Type, Date, Size }, view.Visible);
            // Inserting a column that is already visible moves it: Date goes to the front.
            columns.Insert(0, Date);
            Assert.Equal(new[] { Date, Name, Type, Size }, view.Visible);
            // moving back: lands before the column that stood at the index asked
            columns.Insert(3, Name);
            Assert.Equal(new[] { Date, Type, Name, Size }, view.Visible);
            Assert.True(columns.Hide(Type));
            // Owner is not visible, so hiding it returns false.
            Assert.False(columns.Hide(Owner));
            // A key the view does not know cannot be shown.
            Assert.False(columns.Show(new SHCOLUMNID(Guid.NewGuid(), 1)));
            Assert.Equal(new[] { Date, Name, Size }, view.Visible);
            // The collection's captions follow the view's new order.
            Assert.Equal(new[] { "Date modified", "Name", "Size" }, columns.Select(c => c.Caption));

            // all columns: the ones the view names, and no changes
            var all = new ShellViewColumns(view, true);
            // Counts every column the view names: Name, Size, Type and Date are the four; Owner,
            // whose name is empty, is not among them.
            Assert.Equal(4, all.Count);
            Assert.True(all.Contains(Type));
            // The all-columns collection refuses Show and Hide, and the view's visible list is
            // left as it was.
            Assert.False(all.Show(Type));
            Assert.False(all.Hide(Name));
            Assert.Equal(new[] { Date, Name, Size }, view.Visible);
        }

        /// <summary>
        /// Short aliases for the shell column keys the tests use.
        /// </summary>
        private static readonly SHCOLUMNID Name = SHCOLUMNID.ShellColumnName, Size = SHCOLUMNID.ShellColumnSize,
            Type = SHCOLUMNID.ShellColumnType, Date = SHCOLUMNID.ShellColumnWriteTime, Owner = SHCOLUMNID.ShellColumnOwner;

        /// <summary>
        /// A view's column manager (a native object: Mono cannot hand out IColumnManager for a managed one): five
        /// columns, Owner without a name; Name and Date modified shown.
        /// </summary>
        private class ColumnView : IShellViewProvider
        {
            /// <summary>
            /// Signatures of the native slots; IntPtr self is the object pointer passed as the
            /// first argument of each call.
            /// </summary>
            private delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr ppv);
            private delegate uint RefFn(IntPtr self);
            private delegate int InfoFn(IntPtr self, ref SHCOLUMNID key, IntPtr info);
            private delegate int CountFn(IntPtr self, CM_ENUM_FLAGS flags, out uint count);
            private delegate int GetColumnsFn(IntPtr self, CM_ENUM_FLAGS flags, IntPtr order, uint count);
            private delegate int SetColumnsFn(IntPtr self, IntPtr order, uint visible);

            /// <summary>
            /// Byte size of one column key in native memory, used to step through key arrays.
            /// </summary>
            private static readonly int KeySize = Marshal.SizeOf(typeof(SHCOLUMNID));
            /// <summary>
            /// Full column order; names below is parallel to it by index.
            /// </summary>
            private readonly List<SHCOLUMNID> all = new List<SHCOLUMNID> { Name, Size, Type, Date, Owner };
            private readonly string[] names = { "Name", "Size", "Type", "Date modified", "" };
            /// <summary>
            /// Holds the delegates for as long as the view lives, so their function pointers in the
            /// table stay callable.
            /// </summary>
            private readonly Delegate[] slots;
            private readonly IntPtr self = Marshal.AllocHGlobal(IntPtr.Size);   // kept: the view's wrapper may release it late
            /// <summary>
            /// The visible keys in order; the tests read it, and SetColumns replaces it.
            /// </summary>
            public List<SHCOLUMNID> Visible = new List<SHCOLUMNID> { Name, Date };

            public ColumnView()
            {
                // Slot order follows IColumnManager: QueryInterface, AddRef, Release,
                // SetColumnInfo (accepted and ignored), GetColumnInfo, GetColumnCount, GetColumns,
                // SetColumns. QueryInterface returns the same pointer for any iid, and the
                // reference counts stay at 1.
                slots = new Delegate[]
                {
                    (QueryInterfaceFn)((IntPtr s, ref Guid iid, out IntPtr ppv) => { ppv = s; return 0; }),
                    (RefFn)(s => 1), (RefFn)(s => 1),
                    (InfoFn)((IntPtr s, ref SHCOLUMNID key, IntPtr info) => 0),
                    (InfoFn)((IntPtr s, ref SHCOLUMNID key, IntPtr info) =>
                    {
                        // A key the view does not list fails with E_FAIL.
                        int i = all.IndexOf(key);
                        if (i < 0)
                            return unchecked((int)0x80004005);
                        // Writes the name and its terminating null as UTF-16 at byte 24 of
                        // CM_COLUMNINFO: for "Name", 5 chars (10 bytes).
                        Marshal.Copy((names[i] + "\0").ToCharArray(), 0, info + 24, names[i].Length + 1);   // wszName
                        return 0;
                    }),
                    (CountFn)((IntPtr s, CM_ENUM_FLAGS flags, out uint count) =>
                    {
                        // CM_ENUM_ALL counts all five keys; any other flag counts only the visible
                        // ones.
                        count = (uint)(flags == CM_ENUM_FLAGS.CM_ENUM_ALL ? all : Visible).Count;
                        return 0;
                    }),
                    (GetColumnsFn)((s, flags, order, count) =>
                    {
                        // Copies the first count keys into the caller's array, KeySize bytes
                        // apart.
                        for (int i = 0; i < count; i++)
                            Marshal.StructureToPtr((flags == CM_ENUM_FLAGS.CM_ENUM_ALL ? all : Visible)[i], order + i * KeySize, false);
                        return 0;
                    }),
                    (SetColumnsFn)((s, order, visible) =>
                    {
                        // Reads the first `visible` keys from the caller's array as the new
                        // visible order.
                        Visible = Enumerable.Range(0, (int)visible).Select(i => (SHCOLUMNID)Marshal.PtrToStructure(order + i * KeySize, typeof(SHCOLUMNID))).ToList();
                        return 0;
                    }),
                };
                // One pointer-sized slot per delegate, in the order listed above.
                IntPtr vtable = Marshal.AllocHGlobal(IntPtr.Size * slots.Length);
                for (int i = 0; i < slots.Length; i++)
                    Marshal.WriteIntPtr(vtable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(slots[i]));
                // The object is a single pointer to its function table, as COM expects of an
                // interface pointer.
                Marshal.WriteIntPtr(self, vtable);
            }

            /// <summary>
            /// Wraps the native pointer in a runtime callable wrapper typed as IShellView.
            /// </summary>
            public IShellView GetShellView() => (IShellView)Marshal.GetObjectForIUnknown(self);
        }
    }
}
