using RenneBex.Controls;
using RenneBex.Interop;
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

		[DebuggerHidden]
		public aa(int state)
		{
			// The constructor stores the starting state in hy.
			hy = state;
		}
	}
}
