/*
 * Describes a unit of work that is started with HandleWorkItem or stopped with Terminate, with
 * events signalling completion or termination.
 */
namespace RenneBex
{
    using System;

    public interface IWorkItem
    {
        void HandleWorkItem();
        void Terminate();

        event EventHandler Terminated;
        event EventHandler WorkDone;

        bool AllowAbortUponExceedingTimeLimit { get; }
        int MaxBusyTime { get; set; }
        object Result { get; set; }
        int Tag { get; }
    }
}
