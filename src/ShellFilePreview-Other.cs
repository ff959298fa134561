using RenneBex.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RenneBex
{
	public partial class ShellFilePreview 
	{
		
		/// <summary>
		/// HKCU\Software\Classes is checked first so per-user registrations take precedence over
		/// the merged HKCR view. Returns null if neither key exists.
		/// </summary>
		private static RegistryKey ReadPreviewTypeFromRegistry(string keyName)
		{
			RegistryKey sysFileExtensionKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(string.Format("Software\\Classes\\{0}", keyName));
			// look at HKCU, because extension might be registered there, e.g. if resharper is installed and .axaml is registered by "C# PreviewHandler" not by the default implementation 
			if (sysFileExtensionKey == null)
				sysFileExtensionKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyName);

			return sysFileExtensionKey as RegistryKey;
		}
	}
}
