/*
 * Holds items of any IShellItem type in a private list and exposes them as an IList, with a
 * read-only flag fixed at construction. With the flag set, public Insert, RemoveAt, Add, Clear and
 * Remove throw, while internal AddInternal and ClearInternal still change the contents. Reading,
 * searching by path and extracting all paths work either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenneBex {
	public class SystemShellListItemCollection<ITEM_CLASS> : IList<ITEM_CLASS> where ITEM_CLASS : IShellItem {

		readonly private List<ITEM_CLASS> _Items = new List<ITEM_CLASS>();
		private bool _isReadOnly = true;

		#region SystemShellListItemCollectionBase implementation

		public SystemShellListItemCollection(bool isReadOnly) {
			_isReadOnly = isReadOnly;
		}

		#endregion

		#region IList implementation

		public int IndexOf(ITEM_CLASS item) {
			return _Items.IndexOf(item);
		}

		/// <summary>
		/// Returns the first item whose FullPath matches by PathCollection.SamePath, or -1 for a
		/// null or empty path or no match. Items are scanned in order, so with duplicates the
		/// lowest index wins.
		/// </summary>
		public int IndexOfPath(string path) {
			if (!string.IsNullOrEmpty(path)) {
				for (int index = 0; index <= _Items.Count - 1; index++) {
					IShellItem item = _Items[index];
					if (PathCollection.SamePath(path, item.FullPath)) {
						return index;
					}
				}
			}
			return -1;
		}

		public void Insert(int index, ITEM_CLASS item) {
			if (_isReadOnly) {
				throw new InvalidOperationException("An item cannot be inserted into a " + (this.GetType().Name));
			} else {
				_Items.Insert(index, item);
			}
		}

		public void RemoveAt(int index) {
			if (_isReadOnly) {
				throw new InvalidOperationException("An item cannot be removed from a " + (this.GetType().Name));
			} else {
				_Items.RemoveAt(index);
			}
		}

		public ITEM_CLASS this[int index] {
			get {
				return _Items[index];
			}
			// Replacement is refused even when the collection is writable.
			set {
				throw new InvalidOperationException("An item at index cannot be set in a " + (this.GetType().Name));
			}
		}

		///<summary>add item to the collection.</summary>
		///<exception cref="System.InvalidOperationException">the collection is read-only</exception>
		public virtual void Add(ITEM_CLASS item) {
			if (_isReadOnly) {
				throw new InvalidOperationException("An item cannot be added to a " + (this.GetType().Name));
			} else {
				AddInternal(item);
			}
		}

		/// <summary>
		/// Bypasses the read-only flag, which lets code in the same assembly fill a collection
		/// built read-only. Null items are rejected here, so public Add rejects them too.
		/// </summary>
		internal void AddInternal(ITEM_CLASS item) {
			if (item == null) throw new ArgumentNullException("item");
			_Items.Add(item);
		}

		public virtual void Clear() {
			if (_isReadOnly) {
				throw new InvalidOperationException("Cannot clear a " + (this.GetType().Name));
			} else {
				ClearInternal();
			}
		}

		/// <summary>
		/// Like AddInternal, ignores the read-only flag.
		/// </summary>
		internal void ClearInternal() {
			_Items.Clear();
		}

		public bool Contains(ITEM_CLASS item) {
			return _Items.Contains(item);
		}

		public void CopyTo(ITEM_CLASS[] array, int arrayIndex) {
			_Items.CopyTo(array, arrayIndex);
		}

		public int Count {
			get {
				return _Items.Count;
			}
		}

		public bool IsReadOnly {
			get {
				return _isReadOnly;
			}
		}

		public bool Remove(ITEM_CLASS item) {
			if (_isReadOnly) {
				throw new Exception("Cannot remove from a " + (this.GetType().Name) + " collection is readonly");
			} else {
				return _Items.Remove(item);
			}
		}

		public IEnumerator<ITEM_CLASS> GetEnumerator() {
			return _Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Builds a path array sized to Count. i starts at -1 and is incremented inside the index,
		/// so the first path lands at 0.
		/// </summary>
		public string[] GetFilePaths() {
			ITEM_CLASS item;

			string[] result = new string[this.Count]; int i = -1;
			foreach (ITEM_CLASS item_loopVariable in _Items) {
				item = item_loopVariable;
				result[i += 1] = item.FullPath;
			}
			return result;
		}
	}
}
