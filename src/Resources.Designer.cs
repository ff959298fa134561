using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

using RenneBex;

namespace RenneBex
{
    /// <summary>Cysaren .Net Classes for Shell, Explorer, ShellBrowser and Shell and IO Feature Pack Wrappers Resources</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DoNotObfuscate]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

#pragma warning disable 1591

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("RenneBex.Resources", typeof(Resources).Assembly);

                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        #pragma warning restore 1591

        internal static string AllControlPanelItems
        {
            get
            {
                return ResourceManager.GetString("AllControlPanelItems", resourceCulture);
            }
        }

        internal static string ArrangeIconsBy
        {
            get
            {
                return ResourceManager.GetString("ArrangeIconsBy", resourceCulture);
            }
        }

        internal static string Blank
        {
            get
            {
                return ResourceManager.GetString("Blank", resourceCulture);
            }
        }

        internal static string ControlPanel
        {
            get
            {
                return ResourceManager.GetString("ControlPanel", resourceCulture);
            }
        }

        internal static string Elipsis
        {
            get
            {
                return ResourceManager.GetString("Elipsis", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap ExplorerBrowser16
        {
            get
            {
                object obj = ResourceManager.GetObject("ExplorerBrowser16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ExtensionsHiddenKey
        {
            get
            {
                return ResourceManager.GetString("ExtensionsHiddenKey", resourceCulture);
            }
        }

        internal static string ExtensionsHiddenValue
        {
            get
            {
                return ResourceManager.GetString("ExtensionsHiddenValue", resourceCulture);
            }
        }

        internal static string FileExists
        {
            get
            {
                return ResourceManager.GetString("FileExists", resourceCulture);
            }
        }

        internal static string CysarenComponent_Checkbox_Warning
        {
            get
            {
                return ResourceManager.GetString("CysarenComponent_Checkbox_Warning", resourceCulture);
            }
        }

        internal static string FenroBex_Checkbox_Warning
        {
            get
            {
                return ResourceManager.GetString("CysarenComponent_Checkbox_Warning", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap CysarenPathEdit16
        {
            get
            {
                object obj = ResourceManager.GetObject("CysarenPathEdit16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexChangeNotifier16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexChangeNotifier16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexCombo16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexCombo16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexControlConnector16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexControlConnector16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexCustomCombo16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexCustomCombo16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexDriveList16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexDriveList16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexFileList16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexFileList16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexFilePreview16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexFilePreview16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexHistoryToolStrip16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexHistoryToolStrip16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexHistoryToolStripArrowLeft
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexHistoryToolStripArrowLeft", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexHistoryToolStripArrowRight
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexHistoryToolStripArrowRight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexList16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexList16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RenneBexTree16
        {
            get
            {
                object obj = ResourceManager.GetObject("RenneBexTree16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CysarenThumbnailImage16
        {
            get
            {
                object obj = ResourceManager.GetObject("CysarenThumbnailImage16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ListView_OwnerDraw
        {
            get
            {
                return ResourceManager.GetString("ListView_OwnerDraw", resourceCulture);
            }
        }

        internal static string Location_Unavailable
        {
            get
            {
                return ResourceManager.GetString("Location_Unavailable", resourceCulture);
            }
        }

        internal static string NewFolder
        {
            get
            {
                return ResourceManager.GetString("NewFolder", resourceCulture);
            }
        }

        internal static string NewShortcut
        {
            get
            {
                return ResourceManager.GetString("NewShortcut", resourceCulture);
            }
        }

        internal static string ParentFolder
        {
            get
            {
                return ResourceManager.GetString("ParentFolder", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap ShellBrowserIcon16
        {
            get
            {
                object obj = ResourceManager.GetObject("ShellBrowserIcon16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ShellNewRegistryKey
        {
            get
            {
                return ResourceManager.GetString("ShellNewRegistryKey", resourceCulture);
            }
        }

        internal static string TreeView_DrawMode
        {
            get
            {
                return ResourceManager.GetString("TreeView_DrawMode", resourceCulture);
            }
        }

        internal static string TreeView_ShowLines_Warning
        {
            get
            {
                return ResourceManager.GetString("TreeView_ShowLines_Warning", resourceCulture);
            }
        }
    }
}
