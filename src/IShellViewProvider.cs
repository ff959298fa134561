/*
 * Lets callers obtain an IShellView from any implementing object.
 */
using RenneBex.Com;

namespace RenneBex
{
    interface IShellViewProvider
    {
        IShellView GetShellView();
    }
}
