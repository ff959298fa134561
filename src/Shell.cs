using System;
using System.Collections.Generic;


namespace RenneBex {
	/// <summary>
	/// The class constraint lets the dequeue methods and the indexer return null when there is
	/// nothing to return.
	/// </summary>
	internal class ItemsQueue<T> : IEnumerable<T> where T : class {
		internal delegate bool DetermineRemoveItem(T item, object lParam);
		internal delegate void IterateItemsQueueDelegate(T element, object param);
		protected readonly List<T> m_List = new List<T>();

		/// <summary>
		/// The callback runs while the lock is held, so other threads block until iteration ends.
		/// Monitor locks are reentrant, so the callback may call back into this queue on the same
		/// thread. Null entries are skipped.
		/// </summary>
		public void IterateList(IterateItemsQueueDelegate method, bool iterateFromBeginning, object param) {
			lock (m_List) {
				if (iterateFromBeginning) {
					for (var i = 0; i <= m_List.Count - 1; i++) {
						var iterateItem = m_List[i];
						if (iterateItem != null) {
							method(iterateItem, param);
						}
					}
				} else {
					for (var i = m_List.Count - 1; i >= 0; i--) {
						var iterateItem = m_List[i];
						if (iterateItem != null) {
							method(iterateItem, param);
						}
					}
				}
			}
		}

		public void Add(T item) {
			lock (m_List) {
				m_List.Add(item);
			}
		}

		public bool Remove(T item) {
			lock (m_List) {
				return m_List.Remove(item);
			}
		}

		public int Clear() {
			int returnValue;
			lock (m_List) {
				foreach (T item in m_List) {
					var workItem = item as IWorkItem;
					if (workItem != null) {
						workItem.Terminate();
					}
				}
				// The count is read after every work item is terminated and before clearing, so the
				// return value is the number of items that were removed.
				returnValue = m_List.Count;
				m_List.Clear();
			}
			return returnValue;
		}

		public T DequeueFirst() {
			lock (m_List) {
				// An empty queue returns null, so a null result does not show whether the queue
				// was empty or the first item was null.
				if (m_List.Count == 0) {
					return null;
				}
				var firstItem = m_List[0];
				m_List.RemoveAt(0);
				return firstItem;
			}
		}

		public T DequeueLast() {
			int lastIndex;
			T dequItem;
			lock (m_List) {
				// An empty list gives -1 here, which yields null instead of an index exception.
				lastIndex = m_List.Count - 1;
				if (lastIndex < 0) {
					dequItem = null;
				} else {
					dequItem = m_List[lastIndex];
					m_List.RemoveAt(lastIndex);
				}
			}
			return dequItem;
		}

		public T this[int index] {
			get {
				lock (m_List) {
					// Out-of-range indexes return null rather than throwing.
					if (index < 0)
						return null;
					if (index > m_List.Count - 1) {
						return null;
					}
					return m_List[index];
				}
			}
		}

		public int Count {
			get {
				lock (m_List) {
					return m_List.Count;
				}
			}
		}

		/// <summary>
		/// remove items from the queue list that meet
		/// the conditions established for removal
		/// </summary>
		/// <param name="determineRemoveItem">the delegate used to determine which items to remove</param>
		/// <returns>the number of removed items</returns>
		public int RemoveItems(DetermineRemoveItem determineRemoveItem, object lParam) {
			if (determineRemoveItem == null) {
				throw new ArgumentNullException("determineRemoveItem", "The item that should be removed was 'null'");
			}

			var count = 0;
			lock (m_List) {
				// The index advances only when an item is kept. For example, removing a from [a,
				// b, c] shifts b down to index 0, which is tested next.
				for (var i = 0; i < m_List.Count; ) {
					var item = m_List[i];
					if (determineRemoveItem(item, lParam)) {
						m_List.RemoveAt(i);
						count++;
						//don't increment the index - removed item causes 
						//index to skip an element if it's incremented
						continue;
					}
					i++;
				}
			}
			return count;
		}

		#region IEnumerable Members

		public IEnumerator<T> GetEnumerator() {
			return m_List.GetEnumerator();
		}

	#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return m_List.GetEnumerator();
		}

		#endregion
	}

	internal class WorkItemsQueue : ItemsQueue<IWorkItem> {
		/// <summary>
		/// Remove workitems of the corresponding type from the worklist.
		/// </summary>
		/// <param name="type">the type of work item to be removed</param>
		/// <returns>A <see cref="T"/> <see cref="System.Collections.Generic.List"/> containing the removed work items</returns>
		public List<IWorkItem> RemoveItemsOfType(Type type) {
			return RemoveItemsOfType(type, false);
		}

		public List<IWorkItem> RemoveItemsOfType(Type type, bool extendingTypesAlso) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			var removedItems = new List<IWorkItem>();

			lock (m_List) {
				for (var index = 0; index < m_List.Count; ) {
					var item = m_List[index];
					var itemType = item.GetType();

					if (itemType.Equals(type)) {
						m_List.RemoveAt(index);
						removedItems.Add(item);
						continue; // Don't increment the index - removed item causes index to skip an element if it's incremented
					}

					// Check if we derived this type from the requested type also
					if (extendingTypesAlso) {
						// This check is reached only when the types are not exactly equal.
						// IsAssignableFrom then matches derived classes and implemented
						// interfaces.
						if (type.IsAssignableFrom(itemType)) {
							m_List.RemoveAt(index);
							removedItems.Add(item);
							continue;
						}
					}
					index++;
				}
			}
			return removedItems;
		}

		/// <summary>
		/// Remove workitems of the specified tag from the worklist.
		/// </summary>
		/// <param name="tag">the tag corresponding to work items to be removed</param>
		/// <returns>A <see cref="T"/> <see cref="System.Collections.Generic.List"/> containing the removed work items</returns>
		public List<IWorkItem> RemoveItemsWithTag(int tag) {
			var removedItems = new List<IWorkItem>();

			lock (m_List) {
				for (var index = 0; index < m_List.Count; ) {
					var item = m_List[index];
					if (item.Tag != tag) {
						index++;
						continue;
					}
					// Each matching item is terminated under the lock before it is removed. Items
					// with other tags keep their place, and only then does the index advance.
					item.Terminate();
					m_List.RemoveAt(index);
					removedItems.Add(item);
				}
			}
			return removedItems;
		}
	}
}
