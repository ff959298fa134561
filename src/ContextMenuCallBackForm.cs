/*
 * A form whose window procedure passes popup-menu messages to a shell context menu, when that menu
 * supports IContextMenu2. It then lets the base form handle every message except draw and measure.
 */
using System.Windows.Forms;

namespace RenneBex {
	internal sealed class ContextMenuCallBackForm : Form {
		private IContextMenu2 m_ShellContextMenu = null;

		public ContextMenuCallBackForm(IContextMenu c) {
			// The as cast yields null when the menu lacks IContextMenu2, and WndProc then skips
			// forwarding.
			m_ShellContextMenu = c as IContextMenu2;
		}

		protected override void WndProc(ref Message message) {

			try {
				switch ((ShellApi.WM)message.Msg) {
					
					case ShellApi.WM.INITMENUPOPUP:		// 0x117
					case ShellApi.WM.MENUSELECT:			// 0x011F
					case ShellApi.WM.MENUCHAR:				// 0x120
					case ShellApi.WM.DRAWITEM:				// 0x002B
					case ShellApi.WM.MEASUREITEM:		// 0x002C
						if (m_ShellContextMenu != null) {
							m_ShellContextMenu.HandleMenuMsg(message.Msg, message.WParam, message.LParam);
						}
						break;
					default:
						break;
				}
			} finally {
				// Draw and measure messages are left to the shell menu alone; this sits in finally
				// so other messages still reach the base form even if forwarding throws.
				if (message.Msg != (int)ShellApi.WM.DRAWITEM && message.Msg != (int)ShellApi.WM.MEASUREITEM) {
					base.WndProc(ref message);
				}
			}
		}
	}
}
