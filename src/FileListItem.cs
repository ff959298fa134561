/*
 * Represents a file system object in the list and fills in its detail columns and icon on demand.
 * RefreshDetails gets column text from a ShellBrowser built from Path when the owning FileList
 * shows details, or tiles with details. It falls back to a fast mode that reads the path and file
 * system directly when the item id list is invalid or the object cannot be found. CompleteDetails
 * runs on the worker pool through AcquireImageIndecesViaThreadPool and ItemsWorker, and sets the
 * icon or thumbnail, colors and cut state once under a lock on the item. The file size is cached
 * in m_FileSize, where -1 means not yet read, and is reset whenever Path changes.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Special kind of <see cref="BaseShellListItem" /> that represent a file system object
	/// </summary>
	[Serializable]
	[DebuggerDisplay( "Path={Path} FileSize={FileSize} FileCount={FileCount}" )]
	public class FileListItem : CustomFileListItem
	{
		#region Main methods

		internal void RefreshDetailsIfRequired()
		{
			// Both refresh paths set ColumnInfoAvailable to true at the end, so this call does
			// nothing after one complete refresh.
			if( ColumnInfoAvailable ) {
				return;
			}
			// A customIndex of -1 means every column is refreshed.
			RefreshDetails( -1 );
		}

		internal override void RefreshDetails()
		{
			RefreshDetails( -1 );
		}

	    internal override void RefreshDetails(int customIndex)
	    {
		    FileList _FileList = ListView as FileList;
		    if( _FileList == null ) {
			    return;
		    }
		    // Outside details view and tiles with details, no sub items are shown, so only the
		    // caption and the item state are updated.
		    if( _FileList.View != System.Windows.Forms.View.Details
		        && !( _FileList.ViewState == ViewState.Tile && _FileList.ShowTileDetails ) ) {
			    if( string.IsNullOrEmpty( Text ) ) {
				    Text = Path;
			    }
			    RefreshItem();
			    return;
		    }
		    // Sub items must exist before the loop below writes SubItems[columnIndex].
		    EnsureSubItems( _FileList );
		    // Without a valid id list the shell cannot be asked, so the values are derived from
		    // the path instead.
		    if( AbsoluteItemIdList.IsInvalid ) {
			    RefreshDetailsInternalFastMode();
			    return;
		    }
		    ShellBrowser shellBrowser = null;
		    try {
			    shellBrowser = new ShellBrowser( Path );
			    // The stored id lists are replaced by those resolved from the current Path, so
			    // later calls use the fresh ones.
			    m_AbsoluteItemIdList = shellBrowser.AbsoluteItemIdList;
			    m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
		    } catch( Exception ex ) {
			    // A missing file or directory, or an InvalidOperationException, switches to fast
			    // mode; any other exception propagates to the caller.
			    if( ex is System.IO.FileNotFoundException || ex is System.IO.DirectoryNotFoundException || ex is InvalidOperationException ) {
				    RefreshDetailsInternalFastMode();
				    return;
			    }
			    throw;
		    }
		    try {
			    if( string.IsNullOrEmpty( Text ) ) {
				    Text = shellBrowser.ObjectName;
			    }
			    // The loop starts at 1 because column 0 shows the item's Text.
			    for( int columnIndex = 1; columnIndex < _FileList.Columns.Count; columnIndex++ ) {
				    // A non-negative customIndex limits the refresh to that one column, e.g. 3
				    // updates only column 3.
				    if( customIndex >= 0 && columnIndex != customIndex ) {
					    continue;
				    }
				    if( _FileList.IsCustomColumn( columnIndex ) ) {
					    continue;
				    }
				    int shellIndex = -1;
				    bool resolved = false;
				    // For drives, the type and size columns map to fixed shell indexes 1 and 2
				    // instead of the column's stored ShellIndex.
				    if( PathCollection.IsDrive( shellBrowser.FullPath ) ) {
					    if( _FileList.Columns[ columnIndex ].ShellColumnId == SHCOLUMNID.ShellColumnElementType ) {
						    shellIndex = 1;
						    resolved = true;
					    }
					    else if( _FileList.Columns[ columnIndex ].ShellColumnId == SHCOLUMNID.ShellColumnSize ) {
						    shellIndex = 2;
						    resolved = true;
					    }
				    }
				    if( !resolved ) {
					    // Inside a recycle bin path, the shell index is looked up on this browser
					    // from the column id rather than taken from the column.
					    if( FullPath.IndexOf( "$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase ) >= 0 ) {
						    shellIndex = shellBrowser.GetIndexOfShColumnID( _FileList.Columns[ columnIndex ].ShellColumnId );
					    }
					    else {
						    shellIndex = _FileList.Columns[ columnIndex ].ShellIndex;
					    }
				    }
				    string columnText = string.Empty;
				    // A negative index, for example one that could not be resolved, leaves the
				    // column text empty.
				    if( shellIndex >= 0 ) {
					    columnText = shellBrowser.GetColumnText( shellIndex, false );
				    }
				    SubItems[ columnIndex ].Text = columnText;
			    }
			    ColumnInfoAvailable = true;
			    shellBrowser = null;
		    } finally {
			    if( shellBrowser != null ) {
				    shellBrowser.Dispose();
			    }
			    // RefreshItem runs whether the loop finished or threw.
			    RefreshItem();
		    }
	    }

    	/// <exclude />
		internal void RefreshDetailsInternalFastMode()
		{
			FileList _FileList = ListView as FileList;
			//
			Text = RenneBex.IO.Path.GetFileName( Path );
			// A value of 0 would be the name column, so only a positive index is treated as a
			// separate in-folder column.
			if( _FileList.InFolderColumnIndex > 0 ) {
				SubItems[ (int)_FileList.InFolderColumnIndex ].Text = RenneBex.IO.Path.GetDirectoryName( Path );
			}
			// The indexer returns null when no column with that id is shown, and the column is
			// then skipped.
			if( _FileList.Columns[ SHCOLUMNID.ShellColumnSize ] != null ) {
				SubItems[ _FileList.Columns[ SHCOLUMNID.ShellColumnSize ].Index ].Text =
					ShellApi.NativeMethods.FormatByteSize( RenneBex.IO.File.GetSize( Path ), false );
			}
			if( _FileList.Columns[ SHCOLUMNID.ShellColumnElementType ] != null ) {
				SubItems[ _FileList.Columns[ SHCOLUMNID.ShellColumnElementType ].Index ].Text =
					SystemImageListHelper.GetFileType( RenneBex.IO.Path.GetExtension( Path ), IsFolder );
			}
			ColumnInfoAvailable = true;
		}

		/// <summary>
		/// Re-applies the ghosted and overlay state to the list item after its details were read.
		/// Both only change the native item state, so no repaint is forced.
		/// </summary>
		internal void RefreshItem()
		{
			RefreshGhostedState();
			RefreshOverlayImageIndex();
		}
		#endregion Main methods

		/// <exclude />
		public override bool Rename(string p_NewName)
		{
			// With extensions hidden, the user enters a name without an extension, so the old one
			// is kept; e.g. renaming "report.txt" to "summary" moves it to "summary.txt" in the
			// same directory.
			if( ShellBrowser.FileExtensionsHidden ) {
				string oldName = AbsoluteItemIdList.Path;
				ShellBrowser si = new ShellBrowser(AbsoluteItemIdList);
				try {
					// Only files and .zip folders are renamed here; other folders fall through to
					// base.Rename.
					if( !si.IsFolder || AbsoluteItemIdList.Path.EndsWith( ".zip", StringComparison.CurrentCultureIgnoreCase ) ) {
						try {
							string newFilePath = RenneBex.IO.Path.Combine( RenneBex.IO.Path.GetDirectoryName( oldName ), p_NewName + RenneBex.IO.Path.GetExtension( oldName ) );
							RenneBex.IO.File.Move( oldName, newFilePath );
							si.ObjectName = newFilePath;
							Path = newFilePath;
							base.AfterRename( si, p_NewName, oldName );
							return true;
						} catch {
							// Any failure during the move or the follow-up is reported as false
							// instead of being thrown.
							return false;
						}
					}
				} finally {
					if( si != null ) {
						si.Dispose();
					}
				}
			}
			return base.Rename( p_NewName );
		}

		/// <summary>
		/// Complete the details info of this item
		/// </summary>
		/// <param name="listView"></param>
		[SuppressMessage( "Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "ShellApi.Native.ShellItem" )]
		[SuppressMessage( "Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands" )]
		public override void CompleteDetails(CysarenBaseShellListView listView)
		{
			MethodInvoker invoker = null;
			//
			if( listView == null ) {
				throw new ArgumentNullException("listView");
			}
			//
			lock( this ) {
				if( DetailsCompleted ) {
					return;
				}
				// With no valid id list, only an icon looked up from the path is set.
				if( AbsoluteItemIdList.IsInvalid ) {
					InvokeSetImageIndex( SystemImageListHelper.GetIndexFromPath( Path ) );
					DetailsCompleted = true;
					return;
				}
				//
				Path = AbsoluteItemIdList.Path;
				// Path is refreshed from the id list first; the setter clears the cached size if
				// the path changed.
				using( ShellBrowser shellBrowser = new ShellBrowser( AbsoluteItemIdList ) ) {
					FileList _FileList = listView as FileList;
					SystemImageListHelper helper = _FileList.m_LargeImageListHelper;
					//
					int iconNumber = shellBrowser.IconNumber;
					if( _FileList.ViewState == ViewState.Thumbnails ) {
						ImageList thumbnailImageList = _FileList.thumbNailImageList;
						using( Bitmap image = helper.GetIconAsBitmap( iconNumber, thumbnailImageList.ImageSize,
							_FileList.ThumbnailBorderColor, _FileList.ViewState == ViewState.ExtraLargeIcons ) ) {
							InvokeSetThumbnailImage( thumbnailImageList, image, shellBrowser );
						}
					}
					else {
						InvokeSetImageIndex( iconNumber );
					}
					if( _FileList != null ) {
						if( _FileList.CheckBoxes ) {
							// The check state is refreshed through BeginInvoke because this method
							// may run on a worker thread.
							_FileList.BeginInvoke( invoker ?? (invoker = delegate {
							                                             	RefreshCheckState();
							                                             } ) );
						}
						// Color.Empty turns a highlight off. Encryption is checked after
						// compression, so an item that is both gets the encrypted color.
						if( _FileList.ShowColorCompressed != Color.Empty ) {
							if( shellBrowser.IsCompressed() ) {
								ForeColor = _FileList.ShowColorCompressed;
							}
						}
						if( _FileList.ShowColorEncrypted != Color.Empty ) {
							if( shellBrowser.IsEncrypted() ) {
								ForeColor = _FileList.ShowColorEncrypted;
							}
						}
						if( _FileList.ShowOverlayIcons ) {
							// Ghosted or hidden items are drawn in the cut style.
							if( shellBrowser.HasAttributes( SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN ) ) {
								InvokeSetCut( true );
							}
						}
					}
				}
				DetailsCompleted = true;
			}
		}

		public override void AcquireImageIndecesViaThreadPool()
		{
			if( DetailsCompleted ) {
				return;
			}
			//
			var view = ListView as CysarenBaseShellListView;
			// The work item is queued under the view's WorkerTag and later calls ItemsWorker.
			WorkerThreadPool.Instance.QueueUserWorkItem(ItemsWorker, null, view.WorkerTag);
		}

		private void ItemsWorker( object obj )
		{
			CysarenBaseShellListView _ShellListView;
			//
			_ShellListView = ListView as CysarenBaseShellListView;
			// The item may have left its view before the worker runs, and then nothing is done.
			if( _ShellListView == null ) {
				return;
			}
			CompleteDetails( _ShellListView );
		}

		#region FileListItem(string p_Caption)

		/// <summary>
		/// Create an instance with the specified caption
		/// </summary>
		/// <param name="p_Caption">Caption for this item</param>
		public FileListItem(string p_Caption) : base( p_Caption )
		{
			// -1 marks the size as not yet read; see FileSize.
			m_FileSize = -1;
		}

		#endregion FileListItem(string p_Caption)

		/// <summary>
		/// Creates an item with an empty caption, as the FileList does for each path it adds.
		/// </summary>
		public FileListItem() : this( String.Empty )
		{
		}

		#region Properties
		
		#region Path

		/// <summary>
		/// Gets or sets shell path for the current item
		/// </summary>
		/// <value>Path of the item</value>
		public override string Path {
			get {
				return base.Path;
			}
			set {
				// Only an actual change of path clears the cached size.
				if( base.Path != value ) {
					base.Path = value;
					m_FileSize = -1;
				}
			}
		}

		#endregion Path

		#region FileSize
		/// <summary>
		/// Size in byte of the file
		/// </summary>
		public override long FileSize
		{
			get 
            {
                // Folders report 0. A file's size is read once and then cached until Path changes.
                if( m_FileSize < 0 ) {
					m_FileSize = IsFolder ? 0 : RenneBex.IO.File.GetSize(Path);
				}
				return m_FileSize;
			}
		}
		#endregion FileSize

		#region FileCount
		/// <summary>
		/// Not supported, always 0
		/// </summary>
		[Obsolete( "Not supported." )]
		public int FileCount
		{
			get {
				return 0;
			}
		}
		#endregion FileCount

		#endregion Properties
	}
}
