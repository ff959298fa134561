/*
 * Builds the arguments for loading a file preview. The constructor records the path and looks up a
 * preview handler GUID by the path's lower-cased extension, storing null when the lookup returns
 * Guid.Empty. Callers can then override the GUID, supply their own handler, or toggle thumbnail
 * loading.
 */
#pragma warning disable 1591

namespace RenneBex
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using RenneBex.IO;

    public partial class LoadPreviewEventArgs
    {
        private string m_Path;
        private Guid? m_PreviewHandlerGuid;
        private IShellPreviewHandler m_CustomPreviewHandler;
        
        /// <summary>
        /// Holds the LoadThumbnail flag behind the public property.
        /// </summary>
        private ShellTreeNodeSettings m_ShellTreeNodeSettings;

        public string Path
        {
            get { return m_Path; }
        }

        public bool LoadThumbnail
        {
            get { return m_ShellTreeNodeSettings.LoadThumbnail; }
            // Enabling thumbnails stores Guid.Empty rather than null, unlike the constructor,
            // which turns an empty lookup result into null.
            set
            {
                m_ShellTreeNodeSettings.LoadThumbnail = value;;
                if(value)
                    PreviewHandlerGuid = Guid.Empty;
            }
        }

        public Guid? PreviewHandlerGuid
        {
            get { return m_PreviewHandlerGuid; }
            set { m_PreviewHandlerGuid = value; }
        }

        public IShellPreviewHandler CustomPreviewHandler
        {
            get { return m_CustomPreviewHandler; }
            set { m_CustomPreviewHandler = value; }
        }
        
        public LoadPreviewEventArgs(string path) : base(path)
        {
            m_ShellTreeNodeSettings = new ShellTreeNodeSettings();
            // Written to the field directly, so the setter's GUID reset is skipped here and the
            // extension lookup below decides the GUID.
            m_ShellTreeNodeSettings.LoadThumbnail = true;
            PreviewHandlerGuid = null;

            m_Path = path;
            // Lower-casing makes "Doc.PDF" and "doc.pdf" query the same handler.
            string extension = RenneBex.IO.Path.GetExtension(path).ToLowerInvariant();

            // try to use this data to get a PreviewHandler
            PreviewHandlerGuid = ShellFilePreview.GetPreviewHandlerGuid(extension);

            Log.LogDebugMessage(string.Format("GUID for extension {0}: {1}", extension, PreviewHandlerGuid));

            // if empty, just turn it into null, so that we'll just use the default preview
            if (PreviewHandlerGuid == Guid.Empty)
                PreviewHandlerGuid = null;
        }

        private class ShellTreeNodeSettings
        {
            internal bool LoadThumbnail;
        }

        internal class OwnerData
        {
            internal CysarenBaseShellListView Owner;
        }
        
    }
}
