using System;

using RenneBex.IO;

namespace RenneBex {
	/// <summary> ViewColumn Class </summary>
	public class ShellViewColumn {
		private ShellViewColumns Columns;
		private string caption_;
		private SHCOLUMNID shellColumnId_;

		/// <summary> Not yet Documented </summary>
		internal ShellViewColumn(ShellViewColumns columnCollection, SHCOLUMNID shellColumnId, string caption) {
			Columns = columnCollection;
			caption_ = caption;
			shellColumnId_ = shellColumnId;
		}
		/// <summary> Not yet Documented </summary>
		public string Caption {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get {
				// The caption is fetched lazily on first read and then cached. Because null and
				// empty both count as unset, a caption set to an empty string is fetched again on
				// the next read.
				if (string.IsNullOrEmpty(caption_))
					caption_ = Columns.GetColumnName(ShellColumnId);
				return caption_;
			}
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			set {
				caption_ = value;
				// The caption is written both to the local cache and to the column collection.
				Columns.SetColumnName(ShellColumnId, value);
			}
		}
		/// <summary> Not yet Documented </summary>
		public int Width {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return Columns.GetColumnWidth(ShellColumnId); }
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			set { Columns.SetColumnWidth(ShellColumnId, value); }
		}
		/// <summary> Not yet Documented </summary>
		public SHCOLUMNID ShellColumnId {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return shellColumnId_; }
		}

		/// <summary> Determines whether the specified Object is equal to the current Object. </summary>
		public override bool Equals(object obj) {
			#region Preconditions
			var aColumn = obj as ShellViewColumn;
			if (aColumn == null)
				return false;
			#endregion
			// Two columns are equal when their shell column ids are equal, whatever their captions
			// or owning collections.
			return ShellColumnId.Equals(aColumn.ShellColumnId);
		}

		/// <summary> Serves as a hash function for a particular type. </summary>
		public override int GetHashCode() { return ShellColumnId.GetHashCode(); }
	}
}
