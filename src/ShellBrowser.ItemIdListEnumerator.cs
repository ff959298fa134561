using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace RenneBex;

public partial class ShellBrowser : Component
{
	private sealed partial class ItemIdListEnumerator : IEnumerator<object>, IEnumerator, IDisposable
	{
		/// <summary>
		/// The non-generic Current returns the value of _current that was read before the static array
		/// update, so that update never changes what the caller gets back.
		/// </summary>
		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				object value = _current;
				FILEGROUPDESCRIPTORA.ႤႭ[17] = (char)((uint)FILEGROUPDESCRIPTORA.ႤႭ[17] - (uint)ShellSystemList.ShellViewNativeWindow.ႤႨ[372] & 0xECu);
				return value;
			}
		}

		/// <summary>
		/// _state is the state: 0 before the first item, 1 on an item, -1 when finished.
		/// </summary>
		private int _state;

		private object _current;

		internal ShellBrowser browser;

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get { return _current; }
		}

		[DebuggerHidden]
		public ItemIdListEnumerator(int state)
		{
			// The constructor stores the starting state in _state.
			_state = state;
		}

		/// <summary>
		/// Moves the browser to its next object and yields that object's id list.
		/// </summary>
		public bool MoveNext()
		{
			if (_state < 0)
				return false;
			_state = -1;
			if (!browser.SafeNext())
				return false;
			_current = browser.ItemIdList;
			_state = 1;
			return true;
		}

		[DebuggerHidden]
		public void Reset()
		{
			browser.Reset();
			_state = 0;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			_state = -1;
		}
	}
}
