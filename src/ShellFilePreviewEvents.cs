/*
 * Connects the control to WinForms events and exposes its own. Enabled changes reload or release
 * the preview, resizes go to the active handler, and handle destruction tears down the handler and
 * worker threads. Painting draws the fallback text centered. LoadPreview and AfterPreviewLoaded
 * keep their delegates in the shared thrd object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using IO = System.IO;

namespace RenneBex
{
	partial class ShellFilePreview 
	{
		/// <summary>
		/// Lets other code raise the control's Click and DoubleClick through the base
		/// implementations.
		/// </summary>
		internal void RaiseClick(EventArgs a)
		{
			base.OnClick(a);
		}
		
		internal void RaiseDoubleClick(EventArgs a)
		{
			base.OnDoubleClick(a);
		}
			
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			// Enabling reloads the item that Open recorded while disabled; disabling unloads the
			// handler but keeps the item. The notifier runs only when the control is enabled and
			// AutomaticRefresh is set.
			if (Enabled)
				FullRefresh();
			else
				ShellPreviewHandler = null;
			
			shellChangeNotifier.Enabled = Enabled && automaticRefresh;
		}
		
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The active handler is resized with the control, and the repaint re-centers the
			// fallback text.
			if (ShellPreviewHandler != null)
				ShellPreviewHandler.Resize();
			
			Invalidate();
		}
		
		protected override void OnHandleDestroyed(EventArgs e)
		{
			Log.LogDebugMessage("OnHandleDestroyed");
			// Tears down before the base handler runs; Dispose calls the same method again later.
			DisposeThreads();
			
			base.OnHandleDestroyed(e);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			// When a preview has loaded, defaultTextString is empty and nothing is drawn.
			TextRenderer.DrawText(e.Graphics, defaultTextString, this.Font, this.ClientRectangle, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}
		
		/// <summary>
		/// Triggered before loading the selected item.
		/// </summary>
		[Category("ShellBrowser")]
		public event EventHandler<LoadPreviewEventArgs> LoadPreview
		{
			add 
			{ 
				thrd.dgLoadPreview = (EventHandler<LoadPreviewEventArgs>)Delegate.Combine(thrd.dgLoadPreview, value);
			}
			remove 
			{ 
				thrd.dgLoadPreview = (EventHandler<LoadPreviewEventArgs>)Delegate.Remove(thrd.dgLoadPreview, value);
			}
		}
		
		/// <summary>
		/// Raised from OnLoadedPreviewHandler after an asynchronously loaded handler is shown; the
		/// custom-handler and thumbnail paths do not raise it.
		/// </summary>
		[Category("ShellBrowser")]
		public event EventHandler AfterPreviewLoaded
		{
			add
			{
				thrd.dgAfterPreviewLoaded = Delegate.Combine(thrd.dgAfterPreviewLoaded, value) as EventHandler;
			}
			remove 
			{ 
				thrd.dgAfterPreviewLoaded = Delegate.Remove(thrd.dgAfterPreviewLoaded, value) as EventHandler; 
			}
		}
		#region raise events
		/// <summary>
		/// OnLoadPreview
		/// </summary>
		/// <param name="eventArgs"></param>
		protected internal void OnLoadPreview(LoadPreviewEventArgs eventArgs) 
		{
			// Handlers run synchronously, so their changes to eventArgs are visible to
			// LoadCustomPreviewHandler right after this returns.
			if (thrd.dgLoadPreview == null)
				return;
				
			thrd.dgLoadPreview(this, eventArgs);
		}
		/// <summary>
		/// OnAfterPreviewLoaded
		/// </summary>
		/// <param name="eventArgs"></param>
		protected internal void OnAfterPreviewLoaded(EventArgs eventArgs) 
		{ 
			if (thrd.dgAfterPreviewLoaded != null)
				thrd.dgAfterPreviewLoaded(this, eventArgs);
		}
		#endregion
	}
}
