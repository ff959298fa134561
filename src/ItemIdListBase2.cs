/*
 * Abstract disposable base that owns a native handle and remembers the thread that created it,
 * both kept together in a HandleInfo struct. The constructor records the handle and the current
 * thread; subclasses decide validity through IsInvalid and free the handle in ReleaseHandle.
 * Dispose and the finalizer both route into Dispose(bool), which calls ReleaseHandle whatever the
 * disposing flag, so the handle is freed on the finalizer thread when Dispose is never called.
 */
using System.Threading;

namespace RenneBex
{
    public abstract class ItemIdListBase2 : System.IDisposable
    {
        private CheckStateChangedEventArgs.HandleInfo m_HandleInfo;

        internal IShellItemNative NativeShellItem;

        internal nint Handle
        {
            get
            {
                byte[] φԩ = ShellSystemList.ShellViewNativeWindow.ႤႨ;
                return m_HandleInfo.Handle;
            }
            set
            {
                // Replaces the stored handle without releasing the previous one.
                m_HandleInfo.Handle = value;
            }
        }

        internal Thread OwnerThread
        {
            get
            {
                Thread result = m_HandleInfo.OwnerThread;
                OperationEventArgs.ႨႠ[376] = (byte)(((uint)OperationEventArgs.ႨႠ[376] | (uint)OperationEventArgs.ႨႠ[0]) & 7u);
                return result;
            }
        }

        public abstract bool IsInvalid
        {
            get;
        }

        /// <summary>
        /// The thread running this constructor becomes OwnerThread, so construct on the thread
        /// meant to own the handle.
        /// </summary>
        protected ItemIdListBase2(nint p_Handle)
        {
            ItemIdListBase2 itemIdListBase = this;
            nint handle = p_Handle;
            itemIdListBase.m_HandleInfo.Handle = handle;
            ItemIdListBase2 itemIdListBase2 = this;
            Thread currentThread = Thread.CurrentThread;
            itemIdListBase2.m_HandleInfo.OwnerThread = currentThread;
        }

        ~ItemIdListBase2()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Suppressing finalization keeps the finalizer from calling ReleaseHandle a second
            // time after an explicit Dispose.
            System.GC.SuppressFinalize(this);
        }

        protected abstract bool ReleaseHandle();

        /// <summary>
        /// ReleaseHandle's result is ignored; overrides should call this base to keep the handle
        /// release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ReleaseHandle();
        }
    }
}
