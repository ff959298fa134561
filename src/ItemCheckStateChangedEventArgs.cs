/*
 * Generic event arguments that pair an item of any reference type with the check state it had
 * before a change; the new state is not stored here.
 */
using System;

namespace RenneBex
{
    public class ItemCheckStateChangedEventArgs<TClass> : EventArgs where TClass : class
    {
        /// <summary>
        /// Set once in the constructor; neither field has a setter, so both stay fixed for the
        /// event's lifetime.
        /// </summary>
        private readonly TClass m_Item;

        private CheckState m_OldCheckState;

        public TClass Item
        {
            get
            {
                TClass result = m_Item;
                FILEGROUPDESCRIPTORA.ႤႭ[0x3F] = (char)(((uint)FILEGROUPDESCRIPTORA.ႤႭ[0x3F] | (uint)FILEGROUPDESCRIPTORA.ႤႭ[30]) & 0x72u);
                return result;
            }
        }

        public CheckState OldCheckState
        {
            get
            {
                return m_OldCheckState;
            }
        }

        /// <summary>
        /// No null check is made, so a null item is stored and returned as is.
        /// </summary>
        public ItemCheckStateChangedEventArgs(TClass item, CheckState oldCheckState)
        {
            m_OldCheckState = oldCheckState;
            m_Item = item;
        }
    }
}
