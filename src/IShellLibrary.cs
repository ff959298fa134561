using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>
	/// Slot order follows the native library interface and must not change. Only
	/// LoadLibraryFromItem carries PreserveSig, so it alone returns a failing HRESULT for the
	/// caller to check; every other member throws on failure. Edits go only to the in-memory
	/// representation until Commit or one of the save methods runs. The grfMode passed on load
	/// decides whether those writes are allowed.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	Guid("11a66efa-382e-451a-9234-1e0e12ef3085")]
	internal interface IShellLibrary
	{
		/// <summary>
		/// Intializes the object from a library and the desired access mode.
		/// </summary>
		/// <param name="library">The library to initialize the object from.</param>
		/// <param name="grfMode">The STGM access mode.</param>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int LoadLibraryFromItem([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative library, [In] UInt32 grfMode);

		/// <summary>
		/// Intializes the object from a KNOWNFOLDERID and the desired access mode.
		/// </summary>
		/// <param name="knownfidLibrary">The known folder ID of the library.</param>
		/// <param name="grfMode">The STGM access mode.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int LoadLibraryFromKnownFolder([In] ref Guid knownfidLibrary, [In] UInt32 grfMode);
		/// <summary>
		/// Adds a folder to the in-memory library representation.
		/// </summary>
		/// <param name="location">The folder to add.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int AddFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative location);
		/// <summary>
		/// Removes a folder from the in-memory library representation.
		/// </summary>
		/// <param name="location">The folder to remove.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int RemoveFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative location);
		/// <summary>
		/// Gets the folders from the in-memory library representation.
		/// </summary>
		/// <param name="lff">The members of the library to include.</param>
		/// <param name="riid">The interface ID of the objects to return.</param>
		/// <param name="ppv">When implemented, receives an array of the folders in the library.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetFolders([In] LibraryFolderFilter lff, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
		/// <summary>
		/// Resolves a folder using the nickname specified in the library.
		/// </summary>
		/// <param name="folderToResolve">The folder to resolve.</param>
		/// <param name="timeout">A time-out value, in milliseconds, that prevents unresponsive network locations from hanging the application for too long.</param>
		/// <param name="riid">The interface identifier (IID) of the result object.</param>
		/// <param name="ppv">When implemented, receives the folder that matches the desired <paramref name="riid"/>.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int ResolveFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative folderToResolve, [In] UInt32 timeout, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppv);
		/// <summary>
		/// Gets the default save location for the library, designated in one of the <see cref="DEFAULTSAVEFOLDERTYPE"/> values.
		/// </summary>
		/// <param name="dsft">The default save type to retrieve.</param>
		/// <param name="riid">The interface identifier (IID) of the result object.</param>
		/// <param name="ppv">When implemented, receives the requested folder object.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetDefaultSaveFolder([In] DEFAULTSAVEFOLDERTYPE dsft, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppv);
		/// <summary>
		/// Sets the supplied folder as library save location, designated in one of the <see cref="DEFAULTSAVEFOLDERTYPE"/> values.
		/// </summary>
		/// <param name="dsft">The default save type to set.</param>
		/// <param name="si">The IShellItem to set.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int SetDefaultSaveFolder([In] DEFAULTSAVEFOLDERTYPE dsft, [In, MarshalAs(UnmanagedType.Interface)] IShellItemNative si);
		/// <summary>
		/// Gets the current options.
		/// </summary>
		/// <param name="lofOptions">A <see cref="LIBRARYOPTIONFLAGS"/> value that represents the library options.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetOptions(out LIBRARYOPTIONFLAGS lofOptions);
		/// <summary>
		/// Sets library options.
		/// </summary>
		/// <param name="lofMask">Specifies the <see cref="LIBRARYOPTIONFLAGS"/> that will be changed.</param>
		/// <param name="lofOptions"><see cref="LIBRARYOPTIONFLAGS"/> value that represents the library options.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int SetOptions([In] LIBRARYOPTIONFLAGS lofMask, [In] LIBRARYOPTIONFLAGS lofOptions);
		/// <summary>
		/// Gets the folder type. The results of this method are valid only for Windows Vista or later versions of the Windows operating system.
		/// </summary>
		/// <param name="ftid">When this method returns, contains a the current folder type.  See Knownfoldertypeid.h for the list of available folder types.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetFolderType(out Guid ftid);
		/// <summary>
		/// Sets the folder type. The results of this method are valid only for Windows Vista or later versions of the Windows operating system.
		/// </summary>
		/// <param name="ftid">The new folder type. See Knownfoldertypeid.h for the list of available folder types.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int SetFolderType([In] ref Guid ftid);
		/// <summary>
		/// Gets the icon. The results of this method are valid only for Windows Vista or later versions of the Windows operating system.
		/// </summary>
		/// <param name="icon">When this method returns, contains a <see cref="string"/> that represents the current icon value.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetIcon([MarshalAs(UnmanagedType.LPWStr)] out string icon);
		/// <summary>
		/// Sets the icon. The results of this method are valid only for Windows Vista or later versions of the Windows operating system.
		/// </summary>
		/// <param name="icon">A <see cref="string"/> that represents the new icon value.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int SetIcon([In, MarshalAs(UnmanagedType.LPWStr)] string icon);
		/// <summary>
		/// Commits any changes made to the library since the library was loaded or since the last time the changes were committed. The results of this method are valid only for Windows Vista or later versions of the Windows operating system.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int Commit();
		/// <summary>
		/// Saves the library to the desired location. The results of this method are valid only for Windows Vista or later versions of the Windows operating system.
		/// </summary>
		/// <param name="folderToSaveIn">The desired folder to save the library in.</param>
		/// <param name="libraryName">A <see cref="string"/> that contains the name of the library. Typically, this is the name displayed in UI for the library.</param>
		/// <param name="lsf">An <see cref="LIBRARYSAVEFLAGS"/> value that enables one to specify any special save options.</param>
		/// <param name="savedTo">When this method returns, contains the actual folder that the library was saved in.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int Save([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative folderToSaveIn,
			[In, MarshalAs(UnmanagedType.LPWStr)] string libraryName, [In] LIBRARYSAVEFLAGS lsf,
			[MarshalAs(UnmanagedType.Interface)] out IShellItemNative savedTo);
		/// <summary>
		/// Saves the library to the desired known folder location. The results of this method are valid only for Windows Vista or later versions of the Windows operating system.
		/// </summary>
		/// <param name="kfidToSaveIn">A <see cref="Guid"/> of the Knownfoldervalue ID for the folder in which to save the library.</param>
		/// <param name="libraryName">A <see cref="string"/> that contains the name of the library. Typically, this is the name displayed in UI for the library.</param>
		/// <param name="lsf">An <see cref="LIBRARYSAVEFLAGS"/> value that enables one to specify any special save options.</param>
		/// <param name="savedTo">When this method returns, contains the actual folder that the library was saved in.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int SaveInKnownFolder([In] ref Guid kfidToSaveIn,
			[In, MarshalAs(UnmanagedType.LPWStr)] string libraryName, [In] LIBRARYSAVEFLAGS lsf,
			[MarshalAs(UnmanagedType.Interface)] out IShellItemNative savedTo);
	}
}
