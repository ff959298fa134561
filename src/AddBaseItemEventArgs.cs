using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>
    /// Specialized form of event arguments for explorer control events.
    /// </summary>
    public class AddBaseItemEventArgs : AddItemEventArgsBase<BaseShellItem>
    {
        /// <summary>
        /// Constructs an object of the type.
        /// </summary>
        /// <param name="aItem">The item we are about to add.</param>
        public AddBaseItemEventArgs(BaseShellItem aItem)
            : base(aItem)
        {
        }

        /// <summary>
        /// With automatic layout this struct cannot be marshalled to native code; it only wraps a
        /// tree node reference.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ShellTreeNodeHolder
        {
            internal ShellTreeNode Node;
        }
    }
}
