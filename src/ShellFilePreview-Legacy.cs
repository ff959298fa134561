/*
 * Starts the asynchronous load of the current item through a registered preview handler chosen by
 * GUID. It builds a CommonPreviewHandler, hooks its completion callback to OnLoadedPreviewHandler
 * and starts loading. If the handler cannot be created, the failure is logged and the control
 * falls back through InitPreview.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IO = System.IO;
using RenneBex.IO;

namespace RenneBex
{
	partial class ShellFilePreview
	{	
		private void AfterLoadPreview (System.Nullable<Guid> previewHandlerGuid, IShellPreviewHandler customPreviewHandler)
		{
			if (thrd.itemIdList == null)
				return;
			
			// Open file with specific preview handler
			if (previewHandlerGuid != null && previewHandlerGuid != Guid.Empty && !string.IsNullOrEmpty(thrd.itemIdList.Path))
			{
				BasePreviewHandler previewHandler = null;
				try
				{
					previewHandler = new CommonPreviewHandler(this, previewHandlerGuid.Value);
				}
				catch(Exception exc)
				{
					Log.LogException("Creating or loading the registered previewHandler failed", exc);
					defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_NOT_POSSIBLE);
					// The fallback tries the pdf control or a thumbnail; otherwise OnPaint shows
					// the not-possible text.
					InitPreview();
					return;
				}
				(previewHandler as CommonPreviewHandler).OnLoadedPreview += OnLoadedPreviewHandler;
				(previewHandler as CommonPreviewHandler).Load(this, thrd.itemIdList.Path, thrd.itemIdList);
			}
		}
	}
}
