/*
 * Carries a finished work item's result to Completed event handlers.
 */
using System;

namespace RenneBex {
    public class GUIWorkItemCompletedEventArgs : EventArgs {
        public object Result { get; set; }

        internal GUIWorkItemCompletedEventArgs(object result) {
            Result = result;
        }
    }
}
