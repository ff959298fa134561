using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace RenneBex;

public partial class ShellBrowser : Component
{
	private sealed partial class aa : IEnumerator<object>, IEnumerator, IDisposable
	{
		/// <summary>
		/// The non-generic Current returns the value of hx that was read before the static array
		/// update, so that update never changes what the caller gets back.
		/// </summary>
		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				object value = hx;
				FILEGROUPDESCRIPTORA.ႤႭ[17] = (char)((uint)FILEGROUPDESCRIPTORA.ႤႭ[17] - (uint)ShellSystemList.ShellViewNativeWindow.ႤႨ[372] & 0xECu);
				return value;
			}
		}

		/// <summary>
		/// hy is the state: 0 before the first item, 1 on an item, -1 when finished.
		/// </summary>
		private int hy;

		private object hx;

		internal ShellBrowser browser;

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get { return hx; }
		}

		[DebuggerHidden]
		public aa(int state)
		{
			// The constructor stores the starting state in hy.
			hy = state;
		}

		/// <summary>
		/// Moves the browser to its next object and yields that object's id list.
		/// </summary>
		public bool MoveNext()
		{
			if (hy < 0)
				return false;
			hy = -1;
			if (!browser.SafeNext())
				return false;
			hx = browser.ItemIdList;
			hy = 1;
			return true;
		}

		[DebuggerHidden]
		public void Reset()
		{
			browser.Reset();
			hy = 0;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			hy = -1;
		}
	}
}
