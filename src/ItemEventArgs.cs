using System;

namespace RenneBex
{
    /// <summary>
    /// Specialized form of event arguments for explorer control events.
    /// </summary>
    public class ItemEventArgs<LIST_ITEM> : EventArgs
        where LIST_ITEM : IShellItem
    {
        /// <summary>
        /// The item the event applies to.
        /// </summary>
        public LIST_ITEM Item
        {
            get { return m_item; }
        }
        /// <summary>
        /// Set once in the constructor and exposed read-only, so every listener of one event sees
        /// the same item.
        /// </summary>
        private LIST_ITEM m_item;

        /// <summary>
        /// Constructs an object of the type.
        /// </summary>
        /// <param name="aItem">The item we are about to add.</param>
        public ItemEventArgs(LIST_ITEM aItem)
        {
            m_item = aItem;
        }
    }
}
