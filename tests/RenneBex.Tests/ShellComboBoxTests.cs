using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    [Collection("WinForms")]
    public class ShellComboBoxTests : IDisposable
    {
        private readonly string folder = TestFolder.Make();

        public void Dispose() => Directory.Delete(folder, true);

        private string In(params string[] names) => Path.Combine(new[] { folder }.Concat(names).ToArray());

        [Fact]
        public void Combo_ListsTheHierarchyAndSpecialFolders_AndATypedPathMovesTheJoinedList()
        {
            var form = new Form();
            var connector = new ShellControlConnector();
            var list = new ShellListView { Dock = DockStyle.Fill, ShellDragDrop = false, ShellControlConnector = connector };
            var combo = new ShellComboBox { Dock = DockStyle.Top, ShellControlConnector = connector };
            form.Controls.Add(list);
            form.Controls.Add(combo);
            form.Show();
            try
            {
                list.Path = folder;
                Assert.True(TestFolder.Pump(() => combo.CurrentFolderIdList != null && combo.SelectedPath == folder));
                var items = combo.Items.Cast<ShellComboItem>().ToList();
                // the Desktop, then below it the home folder and Computer, then the drive and each folder down to this one
                Assert.Equal("Desktop", items[0].Caption);
                Assert.Contains(items, i => i.Indent == 1 && i.PIDL.Path == Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                int computer = items.FindIndex(i => i.Indent == 1 && i.Caption == "Computer");
                var chain = new List<string>();
                for (string dir = folder; dir != null; dir = Path.GetDirectoryName(dir))
                    chain.Insert(0, dir);
                Assert.Equal(chain, items.Skip(computer + 1).Select(i => i.PIDL.Path));
                Assert.Equal(Enumerable.Range(2, chain.Count), items.Skip(computer + 1).Select(i => i.Indent));
                Assert.Equal(folder, ((ShellComboItem)combo.SelectedItem).PIDL.Path);

                // a typed path takes the combo and the list joined to it there
                combo.TryExecuteOverlayTextBoxCommand(In("sub1"));
                Assert.True(TestFolder.Pump(() => PathCollection.SamePath(In("sub1"), list.Path)));
                Assert.Equal(In("sub1"), combo.SelectedPath);
                Assert.Equal(new[] { "inner" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(In("sub1"), combo.Items.Cast<ShellComboItem>().Last().PIDL.Path);

                // the drop-down opens, sized by each item's caption and icon, and choosing a folder in it moves the list there
                combo.DroppedDown = true;
                Assert.True(combo.DroppedDown);
                combo.SelectedItem = combo.Items.Cast<ShellComboItem>().First(i => i.PIDL.Path == folder);
                combo.DroppedDown = false;
                Assert.True(TestFolder.Pump(() => PathCollection.SamePath(folder, list.Path)));
                combo.TryExecuteOverlayTextBoxCommand(In("sub1"));
                Assert.True(TestFolder.Pump(() => PathCollection.SamePath(In("sub1"), list.Path)));

                // a typed path that does not exist parses to nothing: neither moves
                combo.TryExecuteOverlayTextBoxCommand(In("missing"));
                Assert.Equal(In("sub1"), combo.SelectedPath);
                Assert.True(PathCollection.SamePath(In("sub1"), list.Path));
            }
            finally
            {
                form.Dispose();
            }
        }

        private class DesignerSite : ISite
        {
            public IComponent Component { get; set; }
            public IContainer Container => null;
            public bool DesignMode => true;
            public string Name { get; set; }
            public object GetService(Type serviceType) => null;
        }

        private class DesignedCombo : ShellComboBox
        {
            public void NewHandle() => RecreateHandle();
        }

        [Fact]
        public void InTheDesigner_ANewHandle_KeepsTheSystemFont()
        {
            var combo = new DesignedCombo();
            combo.Site = new DesignerSite { Component = combo };
            combo.NewHandle();
            Assert.True(combo.UseSystemFont);
            combo.Dispose();
        }
    }
}
