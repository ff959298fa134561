/*
 * Specializes the generic item check-state event arguments for ShellListBaseItem and hosts two
 * internal field bundles: HandleInfo, which ItemIdListBase2 uses to keep a native handle with the
 * thread that created it, and SearchState, grouping a completion flag, a time interval, paths and
 * optional find data.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace RenneBex
{
    public class CheckStateChangedEventArgs : ItemCheckStateChangedEventArgs<ShellListBaseItem>
    {
        /// <summary>
        /// Auto layout lets the runtime choose field order, so these structs cannot be marshaled to
        /// native code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct HandleInfo
        {
            internal nint Handle;

            internal Thread OwnerThread;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct SearchState
        {
            internal bool Done;

            internal DateTimeInterval Interval;

            internal List<string> Paths;

            /// <summary>
            /// Null while no find result is held.
            /// </summary>
            internal WIN32_FIND_DATA? FindData;
        }

        public CheckStateChangedEventArgs(ShellListBaseItem item, CheckState oldCheckState)
            : base(item, oldCheckState)
        {
        }
    }
}
