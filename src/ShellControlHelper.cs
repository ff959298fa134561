using System;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;
using RenneBex.Com;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>
	/// Stellt Hilfsmethoden für die Arbeit mit Elementen der Dateioberfläche bereit
	/// </summary>
	public sealed class ShellControlHelper
	{
		#region Constructor eines Objekts

		private ShellControlHelper()
		{
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Erstellt einen String ausgehend von einem Parameter des Typs Object
		/// </summary>
		/// <param name="pVariant"></param>
		/// <param name="pColumnType"></param>
		/// <returns></returns>
		public static string VariantToString(Object pVariant, SHCOLUMNID pColumnType)
		{
			if (pVariant == null) return String.Empty;

			// The time columns are checked first, so they take the UTC-to-local date path even on
			// Vista and later.
			if (pColumnType.Equals(SHCOLUMNID.ShellColumnAccessTime) || pColumnType.Equals(SHCOLUMNID.ShellColumnCreateTime) ||
				pColumnType.Equals(SHCOLUMNID.ShellColumnWriteTime)) return ShellDateFormatter(pVariant);

			else if (ShellBrowser.IsVistaOrLater) return ShellPropertyValueFormatter(pVariant, pColumnType);

			else if (pColumnType.Equals(SHCOLUMNID.ShellColumnSize)) return ShellApi.NativeMethods.FormatByteSize(ShellNumberParser(pVariant), true);

			else if (pColumnType.Equals(SHCOLUMNID.ShellColumnVolumeFreeSize) ||
				pColumnType.Equals(SHCOLUMNID.ShellColumnVolumeFullCapacity)) return ShellApi.NativeMethods.FormatByteSize(ShellNumberParser(pVariant), false);
			
			else if (pColumnType.Equals(SHCOLUMNID.ShellColumnElementType)) return SystemImageListHelper.GetFileType(pVariant.ToString());
			
			else if (pVariant is string[]) // Windows versions prior to Vista
			{
				String _labelText = String.Empty;
				// The array items are joined with "; ", and the break leaves no separator after
				// the last item: {"a","b"} becomes "a; b".
				for (int i = 0; i < ((string[])pVariant).Length; i++)
				{
					_labelText = _labelText + ((string[])pVariant)[i];
					if (i >= (((string[])pVariant).Length - 1)) break;
					_labelText = _labelText + "; ";
				}

				return _labelText;
			}
			
			return pVariant.ToString();
		}

		/// <summary>
		/// Gibt das gewählte Element für die Formatierung zurück
		/// </summary>
		/// <param name="pVariant"></param>
		/// <param name="pColumnType"></param>
		/// <returns></returns>
		static string ShellPropertyValueFormatter(Object pVariant, SHCOLUMNID pColumnType)
		{
			// Vista or higher versions of Windows
			IPropertyDescription _propDescription = null;
			Guid _iid = ShellApi.IID_IPropertyDescription;

			int _result = ShellApi.NativeMethods.PSGetPropertyDescription(ref pColumnType, ref _iid, out _propDescription);
			
			if (ShellApi.Succeeded(_result))
			{
				string propVal = String.Empty;
				PropertyDescriptionFormatOptions _formatOptions = PropertyDescriptionFormatOptions.None;

				// Size is shown in KB through the AlwaysKB option, so small files do not appear in
				// bytes.
				if (pColumnType.Equals(SHCOLUMNID.ShellColumnSize))
					_formatOptions = PropertyDescriptionFormatOptions.AlwaysKB;

				_result = _propDescription.FormatForDisplay(ref pVariant, _formatOptions, out propVal);

				// If formatting fails, or no property description is found, the raw ToString of
				// the value is returned.
				if (ShellApi.Succeeded(_result)) return propVal;
				else return pVariant.ToString();
			}
			
			return pVariant.ToString();
		}

		/// <summary>
		/// Gibt das gewählte Datum für die Formatierung zurück
		/// </summary>
		/// <param name="pVariant"></param>
		/// <returns></returns>
		static string ShellDateFormatter(Object pVariant)
		{
			DateTime _datetime;

			// Values that are not a DateTime yield an empty string rather than an exception.
			if (pVariant is DateTime)
				_datetime = (DateTime)pVariant;
			else
				return String.Empty;
			
			// The stored time is treated as UTC whatever its Kind, then converted to local time.
			return (DateTime.SpecifyKind(_datetime, DateTimeKind.Utc)).ToLocalTime().ToString();
		}

		/// <summary>
		/// Versucht einen Wert des Elements (Spalten der Dateien) mit den elementaren Informationen zu laden
		/// </summary>
		/// <param name="pVariant"></param>
		/// <returns></returns>
		static Int64 ShellNumberParser(Object pVariant)
		{
			Int64 pSizeResult;
			// Values that cannot be parsed give 0, which the formatter then shows as a zero size.
			if (Int64.TryParse(pVariant.ToString(), out pSizeResult)) return pSizeResult;
			else return 0;
		}

		/// <summary>
		/// Gibt die aktuelle DPI Auflösung zurück
		/// </summary>
		/// <returns></returns>
		public static int GetCurrentDPI()
		{
			Graphics dc = Graphics.FromHwnd(IntPtr.Zero);

			IntPtr deviceCntxt = dc.GetHdc();
			// LOGPIXELSX gives the horizontal DPI of the screen DC; for example 96 means 100%
			// scaling.
			int dpi = ShellApi.NativeMethods.GetDeviceCaps(deviceCntxt, ShellApi.LOGPIXELSX); // Logical pixels inch in X
			// Mono's Graphics finalizer throws (and ends the process) while the HDC is still out.
			dc.ReleaseHdc(deviceCntxt);
			dc.Dispose();

			return dpi;
		}

		/// <summary>
		/// Erstellt einen Ablagebehälter des Datei-Objekts
		/// </summary>
		/// <param name="pForDataObject"></param>
		public static void CreateDragHelper(System.Runtime.InteropServices.ComTypes.IDataObject pForDataObject)
		{
			if (pForDataObject == null) return;

			Type _dragHelperClsType = Type.GetTypeFromCLSID(ShellApi.CLSID_DragDropHelper, true);
			IDragSourceHelper2 _dragHelper = Activator.CreateInstance(_dragHelperClsType) as IDragSourceHelper2;

			// SetFlags(1) is passed on as given. The drag image is taken from the current cursor
			// position, with no source window.
			if (_dragHelper != null)
			{
				_dragHelper.SetFlags(1);
				Point point = Cursor.Position;
				_dragHelper.InitializeFromWindow(IntPtr.Zero, ref point, pForDataObject);
			}
		}

		/// <summary>
		/// Setzt die editierbare Überschrift in der Bearbeitung um
		/// </summary>
		/// <param name="pEditControlHandle"></param>
		/// <param name="pLabelText"></param>
		public static void SetEditableCaption(IntPtr pEditControlHandle, string pLabelText)
		{
			ShellApi.NativeMethods.SendMessage(pEditControlHandle, ShellApi.WM_SETTEXT, IntPtr.Zero, pLabelText);
		}

		/// <summary>
		/// Setzt die editierbare Überschrift in der Bearbeitung um
		/// </summary>
		/// <param name="pEditControlHandle"></param>
		/// <param name="pShellItem"></param>
		/// <param name="pCaption"></param>
		/// <param name="pLabelText"></param>
		public static void SetEditableCaption(IntPtr pEditControlHandle, IShellItem pShellItem, string pCaption, ref string pLabelText)
		{
			// pLabelText is always set to the full caption, even when the edit control is not
			// updated.
			pLabelText = pCaption;
			
			if (pEditControlHandle != IntPtr.Zero && PathCollection.IsDrive(pShellItem.FullPath))
			{
				// Drive captions are cut before the last "(", together with the character in front
				// of it, so "Data (D:)" becomes "Data". A caption with no "(", or one that starts
				// with "(", is left whole.
				int _editedNameIndex = pCaption.LastIndexOf('(');

				if (_editedNameIndex <= 0)
					return;

				pLabelText = pCaption.Substring(0, _editedNameIndex-1);
				ShellApi.NativeMethods.SendMessage(pEditControlHandle, ShellApi.WM_SETTEXT, IntPtr.Zero, pLabelText);
			}
		}

		/// <summary>
		/// Erstellt eine 32-Bit Bitmap, sodass die ursprüngliche Bitmap Handle erhalten bleibt
		/// </summary>
		/// <param name="pHBitmap"></param>
		/// <param name="pSize"></param>
		/// <param name="pBitmapSource"></param>
		/// <returns></returns>
		public static System.Drawing.Image FromHbitmap(IntPtr pHBitmap, Size pSize, out Bitmap pBitmapSource)
		{
			Image _bitmapCopy = null;
			pBitmapSource = null;

			try
			{
				// Any failure in the alpha path is swallowed, and the plain GDI+ conversion below
				// is used instead.
				_bitmapCopy = GetIconBitmap(pHBitmap, out pBitmapSource);
			}
			catch (Exception)
			{
			}

			// Fallback: MakeTransparent with no argument uses the colour of the bottom-left pixel
			// as the transparent colour.
			if (_bitmapCopy == null)
			{
				Bitmap _bitmap = System.Drawing.Image.FromHbitmap(pHBitmap);
				_bitmap.MakeTransparent();
				_bitmapCopy = _bitmap;
			}

			if (_bitmapCopy != null)
			{
				// Only bitmaps larger than pSize are scaled down; smaller ones are returned at
				// their own size. The larger one is disposed once it has been replaced.
				if (_bitmapCopy.Height > pSize.Height || _bitmapCopy.Width > pSize.Width)
				{
					Image resizedBitmap = new Bitmap(_bitmapCopy, pSize);
					_bitmapCopy.Dispose();
					_bitmapCopy = resizedBitmap;
				}
			}

			return _bitmapCopy;
		}

		/// <summary>
		/// Ermittelt eine einzelne Bitmap ausgehend von einer Icon Bitmap
		/// </summary>
		/// <param name="pBitmap"></param>
		/// <param name="pShellBitmap"></param>
		/// <returns></returns>
		static Bitmap GetIconBitmap(IntPtr pBitmap, out Bitmap pShellBitmap)
		{
			pShellBitmap = null;

			Bitmap _bitmapQ = null;
			Bitmap _bitmapSource = null;
			BitmapData _sourceBitmap = null;
			BitmapData _clonedBitmap = null;

			try
			{
				_bitmapSource = Image.FromHbitmap(pBitmap);
				_sourceBitmap = _bitmapSource.LockBits(new Rectangle(0, 0, _bitmapSource.Width, _bitmapSource.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, _bitmapSource.PixelFormat);

				// The pixels are copied into a new 32bppArgb bitmap only when partial alpha is
				// found; otherwise GDI+ would show the alpha bytes of a 32bppRgb source as opaque.
				if (IsAlphaBitmap(_sourceBitmap))
				{
					_bitmapQ = new Bitmap(_bitmapSource.Width, _bitmapSource.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					_clonedBitmap = _bitmapQ.LockBits(new Rectangle(0,0, _bitmapSource.Width, _bitmapSource.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					CopySourceToTarget(_sourceBitmap, _clonedBitmap);
				}
			}
			finally
			{
				// Each UnlockBits is guarded by its own checks, so a failure part way through
				// unlocks only what was locked.
				if (_bitmapSource != null && _sourceBitmap != null)
					_bitmapSource.UnlockBits(_sourceBitmap);

				if (_bitmapQ != null && _clonedBitmap != null)
					_bitmapQ.UnlockBits(_clonedBitmap);

				if (_bitmapSource != null)
					_bitmapSource.Dispose();
			}

			// When no alpha copy was made, the bitmap is reloaded from the handle, because the
			// first one stays locked until the finally block runs.
			if (_bitmapQ == null)
				_bitmapQ = Image.FromHbitmap(pBitmap);

			_bitmapQ.MakeTransparent(Color.FromArgb(13, 11, 12));
			return _bitmapQ;
		}

		/// <summary>
		/// Inhalte überschreiben
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		static void CopySourceToTarget(BitmapData source, BitmapData target)
		{
			int sourceLine = 0;
			int targetLine = 0;
			int height = 0;

			// Scan0 is added as a 32-bit or a 64-bit value to match the pointer size of the
			// process.
			if (IntPtr.Size == 4)
			{
				// The offsets step by Stride on both sides, so the source and target rows stay
				// matched; Math.Abs keeps the copy length positive when Stride is negative.
				for (int y = 0; y < target.Height; y++, sourceLine += source.Stride, targetLine += target.Stride, height++)
				{
					IntPtr sourceLinePtr = new IntPtr(source.Scan0.ToInt32() + sourceLine);
					IntPtr targetLinePtr = new IntPtr(target.Scan0.ToInt32() + targetLine);
						ShellApi.NativeMethods.CopyMemory(targetLinePtr, sourceLinePtr, Math.Abs(target.Stride));
				}
			}
			else
			{
				for (int y = 0; y < target.Height; y++, sourceLine += source.Stride, targetLine += target.Stride, height++)
				{
					IntPtr sourceLinePtr = new IntPtr(source.Scan0.ToInt64() + sourceLine);
					IntPtr targetLinePtr = new IntPtr(target.Scan0.ToInt64() + targetLine);
						ShellApi.NativeMethods.CopyMemory(targetLinePtr, sourceLinePtr, Math.Abs(target.Stride));
				}
			}
		}


		#region Alpha Bitmap Helper

		/// <summary>
		/// Is Bitmap Alpha
		/// </summary>
		/// <param name="bitmap"></param>
		/// <returns></returns>
		static bool IsAlphaBitmap(BitmapData bitmap)
		{
			// Only 32-bit formats are scanned, because the loop reads 4 bytes per pixel; any other
			// format is treated as having no alpha.
			if (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb &&
				bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppRgb)
				return false;

			for (int scanLine = 0; scanLine < bitmap.Height; scanLine++)
			{
				// Each row is read at Stride * line + 4 * pixel, so a 16x16 bitmap with stride 64
				// reads row 3, pixel 5 at offset 212.
				for (int line = 0; line <= bitmap.Height - 1; line++)
				{
					for (int pixel = 0; pixel <= bitmap.Width - 1; pixel++)
					{
						// Read out the data (color) at this point
						Color targetAlpha = Color.FromArgb(Marshal.ReadInt32(bitmap.Scan0, bitmap.Stride * line + 4 * pixel));
						// Alpha values of exactly 0 or 255 do not count; only a partial alpha
						// value marks the bitmap as alpha-bearing, so a fully opaque 32bppRgb
						// bitmap returns false here.
						if (targetAlpha.A > 0 && targetAlpha.A < 255)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Wether to show the favourite icon in the explorer
		/// </summary>
		/// <returns></returns>
		public static bool ShellShowFavorites()
		{
			// On Windows 8 and later, Favorites are shown unless NavPaneShowFavorites is set to
			// something other than 1. On Windows 7 they are always shown.
			if (ShellBrowser.IsWindows8OrLater)
			{
				RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced\\");
				int v = 0;
				if (regKey != null)
				{
					v = (int)regKey.GetValue("NavPaneShowFavorites", 1);
					regKey.Close();
				}

				return v == 1;
			}

			if (ShellBrowser.IsWindows7OrLater)
				return true;

			return false;
		}

		/// <summary>
		/// Whether to show the one drive icon in the explorer
		/// </summary>
		/// <returns></returns>
		public static bool ShellShowOneDrive()
		{
			// It's only available on Windows 8 or higher.
			if (!ShellBrowser.IsWindows8OrLater)
				return false;
						
			RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\CLSID\{018D5C66-4533-4307-9B53-224DE2ED1FE6}\");
			int v = 0;
			if (regKey != null)
			{
				// The cast to int assumes the value is stored as a DWORD; a value of another type
				// would throw here.
				v = (int)regKey.GetValue("System.IsPinnedToNameSpaceTree", 0);
				regKey.Close();
			}

			return v == 1;
		}


		/// <summary>
		/// Whether to show all folders in the explorer
		/// </summary>
		/// <returns></returns>
		public static bool ShellShowAllFolders()
		{
			if (!ShellBrowser.IsWindows7OrLater)
				return false;
			
			RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced\\");
			int v = 0;
			if (regKey != null)
			{
				v = (int)regKey.GetValue("NavPaneShowAllFolders", 0);
				regKey.Close();
			}

			return v == 1;
		}
		
		/// <summary>
		/// Whether to show the library icon in the explorer
		/// </summary>
		/// <returns></returns>
		public static bool ShellShowLibraries()
		{
			if (ShellBrowser.IsWindows8OrLater)
			{
				// The 64-bit registry view is read, so a 32-bit process sees the same Libraries
				// pin value as 64-bit Explorer.
				int v = (int)(ShellApi.GetRegValue(ShellApi.RegRootKey.HKEY_CURRENT_USER, @"Software\Classes\CLSID\{031E4825-7B94-4dc3-B131-E946B44C8DD5}\", ShellApi.RegistryAccess.QueryValue | ShellApi.RegistryAccess.WOW64_64Key,
				"System.IsPinnedToNameSpaceTree", 0));

				return v == 1;
			}
			
			if (ShellBrowser.IsWindows7OrLater)
				return true;
			
			return false;
		}

		/// <summary>
		/// Whether to expand to current dir in the explorer
		/// </summary>
		/// <returns></returns>
		public static bool ShellExpandToCurrentFolder()
		{
			// The function is only running in Windows 7 and higher versions.
			if (!ShellBrowser.IsWindows7OrLater)
				return true;
			
			RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced\\");
			int v = 0;
			if (regKey != null)
			{
				v = (int)regKey.GetValue("NavPaneExpandToCurrentFolder", 0);
				regKey.Close();
			}

			return v == 1;
		}

		#endregion
	}
}
