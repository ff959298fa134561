using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>
    /// Sets the process error mode (SetErrorMode) for the lifetime of the object; Dispose restores
    /// the previous mode.
    /// </summary>
    internal sealed class ChangeErrorMode : IDisposable
    {
        private readonly uint m_OldMode;
        private bool m_Disposed;

        public ChangeErrorMode(ErrorModes mode)
        {
            m_OldMode = SetErrorMode((uint)mode);
        }

        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;
            SetErrorMode(m_OldMode);
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetErrorMode(uint uMode);
    }
}
