/*
 * Event data holding a command string, plus a flag that starts false and that a handler sets to
 * mark the command as processed.
 */
using System;

namespace RenneBex {
    public class InvokeCommandEventArgs : EventArgs {
        bool invocationProcessed = false;
        string command = null;

        public InvokeCommandEventArgs(string command) {
            this.command = command as string;
        }

        public string Command {
            get { return command; }
        }

        public bool InvocationProcessed {
            get { return invocationProcessed; }
            set { invocationProcessed = value; }
        }
    }
}
