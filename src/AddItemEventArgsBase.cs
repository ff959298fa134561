namespace RenneBex
{
    /// <summary>
    /// Slightly specialized form of event arguments for explorer control events.
    /// </summary>
    public class AddItemEventArgsBase<LIST_ITEM> : ItemEventArgs<LIST_ITEM>
        where LIST_ITEM : IShellItem
    {
        /// <summary>
        /// Should the item be added? (true by default)
        /// </summary>
        public bool CanAdd
        {
            get { return m_canAdd; }
            set { m_canAdd = value; }
        }
        /// <summary>
        /// Starts true, so the item is added unless a listener clears it; listeners share one args
        /// object, so the last to set it decides.
        /// </summary>
        private bool m_canAdd = true;

        /// <summary>
        /// Constructs an object of the type.
        /// </summary>
        /// <param name="aItem">The item we are about to add.</param>
        public AddItemEventArgsBase(LIST_ITEM aItem):base(aItem)
        {
        }
    }
}
