using System;
using System.IO;
using System.Windows.Forms;
using RenneBex;

namespace Explorer
{
	// A small explorer: folder tree, file list, path combo box, back/forward history and a preview,
	// all kept on one folder by a ShellControlConnector. Start it with the folder to open.
	class ExplorerForm : Form
	{
		readonly ShellControlConnector connector = new ShellControlConnector();
		readonly ShellTreeView tree = new ShellTreeView();
		readonly ShellListView list = new ShellListView();
		readonly ShellComboBox combo = new ShellComboBox();
		readonly ShellHistoryToolStrip history = new ShellHistoryToolStrip();
		readonly ShellFilePreview preview = new ShellFilePreview();

		public ExplorerForm(string folder)
		{
			Text = "Explorer - " + folder;
			Width = 1100;
			Height = 700;

			// Shell drag and drop creates the Windows drag helper through
			// Activator.CreateInstance(Type.GetTypeFromCLSID(...)), which aborts the Mono process,
			// so it is turned off here and the controls use Windows Forms drag and drop.
			tree.ShellDragDrop = false;
			list.ShellDragDrop = false;

			list.View = View.Details;
			tree.Dock = DockStyle.Fill;
			list.Dock = DockStyle.Fill;
			preview.Dock = DockStyle.Fill;
			combo.Dock = DockStyle.Top;
			history.Dock = DockStyle.Top;

			var right = new SplitContainer { Dock = DockStyle.Fill };
			right.Panel1.Controls.Add(list);
			right.Panel2.Controls.Add(preview);
			var main = new SplitContainer { Dock = DockStyle.Fill };
			main.Panel1.Controls.Add(tree);
			main.Panel2.Controls.Add(right);
			Controls.Add(main);
			Controls.Add(combo);
			Controls.Add(history);

			tree.ShellControlConnector = connector;
			list.ShellControlConnector = connector;
			combo.ShellControlConnector = connector;
			history.ShellControlConnector = connector;
			preview.ShellControlConnector = connector;

			// The tree reports the folder to the connector, which moves the other controls there.
			Load += (s, e) =>
			{
				main.SplitterDistance = 260;
				right.SplitterDistance = 560;
				tree.SelectedPath = folder;
				ActiveControl = tree;
			};
		}

		[STAThread]
		static void Main(string[] args)
		{
			string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Environment.CurrentDirectory);
			Application.EnableVisualStyles();
			// The shell stand-in makes no thumbnails, so the preview draws pictures from the file itself.
			ShellBrowser.SetThumbnailProvider((path, size) =>
			{
				try
				{
					using (var image = System.Drawing.Image.FromFile(path))
					{
						float scale = Math.Min(1f, Math.Min((float)size.Width / image.Width, (float)size.Height / image.Height));
						return new System.Drawing.Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
					}
				}
				catch (Exception) { return null; }   // not a picture
			});
			Application.Run(new ExplorerForm(folder));
		}
	}
}
