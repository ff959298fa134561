/*
 * Previews the selected shell item as a thumbnail inside the host control. Load builds a hidden,
 * disabled ThumbnailImage and wires its events. Show then points it at the item's ItemIdList and
 * reveals it, and Unload clears and disposes it. Clicks go to the host. Double-clicks also run a
 * context menu command on the item.
 */
using System;
using System.Windows.Forms;


namespace RenneBex
{
 internal class ImagePreviewHandler : BasePreviewHandler
  {
  ThumbnailImage m_ThumbnailImage;

   internal ImagePreviewHandler(ShellFilePreview parent)
    : base(parent)
   {
   }

   protected override void Dispose(bool disposing)
   {
    if (m_ThumbnailImage != null)
    {
     m_ThumbnailImage.Dispose();
     m_ThumbnailImage = null;
    }

    base.Dispose(disposing);
   }


   public override bool Load(ShellFilePreview p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
   {
		 base.Load(p_Parent, p_Path, p_AbsolutePidl);

		 bool ret = true;

		// The control starts hidden and disabled; Show enables it, and ThumbnailLoaded disables it
		// again when loading ends with no image.
		m_ThumbnailImage = new ThumbnailImage();
         m_ThumbnailImage.Dock = DockStyle.Fill;
		 m_ThumbnailImage.Parent = HostControl;
		 m_ThumbnailImage.Enabled = false;
		 m_ThumbnailImage.Visible = false;
		 m_ThumbnailImage.IconsAsThumnbnails = false;
		 m_ThumbnailImage.Click += new EventHandler(ThumbnailImage_Click);
		 m_ThumbnailImage.DoubleClick += new EventHandler(ThumbnailImage_DoubleClick);
		 m_ThumbnailImage.ThumbnailLoaded += new EventHandler(ThumbnailImage_ThumbnailLoaded);
		 HostControl.Controls.Add(m_ThumbnailImage);
		 // EndInit comes after all properties and handlers are set, so ThumbnailLoaded is wired
		 // before any load can finish.
		 m_ThumbnailImage.EndInit();

		 return(ret);
	}

	public override void Show()
	{
		if (m_ThumbnailImage != null)
		{
			m_ThumbnailImage.SelectedFileChange(ItemIdList);
			m_ThumbnailImage.Show();
			m_ThumbnailImage.Enabled = true;
		}
        // The host is told the preview is loaded even when no thumbnail exists.
        HostControl.OnAfterPreviewLoaded(new EventArgs());
   }

	public override void Resize()
	{
		m_ThumbnailImage.Refresh();
	}

	public override void Unload()
	{
		// The field is nulled even when it was already null, so repeated calls do nothing.
		ThumbnailImage thumbImage = m_ThumbnailImage;

		if (thumbImage != null)
		{
      thumbImage.ClearImage();
     thumbImage.Dispose();
		}

		m_ThumbnailImage = null;
	}

   void ThumbnailImage_ThumbnailLoaded(object sender, EventArgs e)
  {
   // Hiding and disabling here also blocks the double-click action, since that handler requires
   // m_ThumbnailImage.Enabled.
   if (m_ThumbnailImage.Image == null)
   {
    m_ThumbnailImage.Visible = false;
    m_ThumbnailImage.Enabled = false;
   }
  }


   void ThumbnailImage_Click(object sender, EventArgs e)
  {
   HostControl.RaiseClick(e);
  }


   void ThumbnailImage_DoubleClick(object sender, EventArgs e)
   {
    // All three checks must pass: the host is enabled, the thumbnail is enabled (it loaded an
    // image), and an item is set.
    if ((HostControl.Enabled) && (m_ThumbnailImage.Enabled) && (ItemIdList != null))
    {
     using (ShellBrowser iZFolder = new ShellBrowser())
     {
      iZFolder.AbsoluteItemIdList = ItemIdList;
      // The empty verb is passed as is, and the ShellBrowser is disposed as soon as the command
      // returns.
      iZFolder.InvokeContextMenuCommand(string.Empty);
     }
     HostControl.RaiseDoubleClick(e);
    }
   }
  }
}
