namespace RenneBex.IO
{
    #region namespace using

    using System.Windows.Forms;

    #endregion namespace using

    /// <summary>
    /// Implements a inherited NativeWindow User interface class,
    /// that can be used to receive windows events.
    /// This inherited NativeWindow class (will NOT be displayed on the user desktop)
    /// it will be the 'HOST' for the ShellNotification callback class.
    /// </summary>
    internal sealed class ChangeNotifierCallBackForm : NativeWindow
    {
        /// <summary>
        /// The message id used for the shell change notifications.
        /// </summary>
        internal const int ShellChangeNotificationMessage = 2011;

        /// <summary>
        /// Initialies a new instance of this class.
        /// </summary>
        /// <param name="c">The parent notifier</param>
        public ChangeNotifierCallBackForm(ShellChangeNotifier c)
        {
            // The notifier is stored before the handle is created, because messages can start
            // arriving as soon as the handle exists.
            this.ChangeNotifier = c;

            // This code associates the new instance of this child class 
            // to the current process, and allows it to 
            // start receiving some windows events.
            // Mono's X11 backend sets the window title from Caption and throws on null.
            this.CreateHandle(new CreateParams() { Caption = string.Empty });
        }

        // Implements the inherited methods from this class.
        // This part of the code is marked as an override so every time that windows
        // notices a event in the shell, it will call the method below

        /// <summary>
        /// Overrides/Implements the NativeWindows method for the wndproc
        /// Creates the real waiting for messages event you would like to listen for.
        /// </summary>
        /// <param name="message">The message.</param>
        protected override void WndProc(ref Message message)
        {
            // Once Dispose has begun, every message is dropped, so no call reaches the notifier
            // while the handle is being torn down.
            if (this.isDisposing)
            {
                return;
            }

            // Only the shell change message id is forwarded; all other messages go straight to the
            // default handling below.
            if (message.Msg == ShellChangeNotificationMessage)
            {
                // let the ChangeNotifier class handle the change

                this.ChangeNotifier.WindowProc(ref message);
            }

            // Execute the default behaviour for all
            // the windows messages that are sent thru here.
            base.WndProc(ref message);
        }

        /// <summary>
        /// Releases all resources used by this component
        /// </summary>
        public void Dispose()
        {
            // The flag is set before DestroyHandle, because destroying the handle still sends
            // messages through WndProc.
            this.isDisposing = true;
            // Mono's X11 driver destroys only a Control's window (it casts the NativeWindow); this one is released.
            try { this.DestroyHandle(); } catch (System.InvalidCastException) { this.ReleaseHandle(); }
        }

        /// <summary>
        /// The parent ChangeNotifier
        /// </summary>
        private ShellChangeNotifier ChangeNotifier;

        /// <summary>
        /// Is the class disposing?
        /// </summary>
        private bool isDisposing;
    }
}
