/*
 * Wraps a ShellListItem as event arguments by passing it straight to the generic
 * AddItemEventArgsBase, with the type parameter fixed to ShellListItem.
 */
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;
namespace RenneBex
{
    public class AddItemEventArgs : AddItemEventArgsBase<ShellListItem>
    {
        public AddItemEventArgs(ShellListItem aItem) : base(aItem)
        {
        }
    }
}
