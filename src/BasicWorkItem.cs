using System;

namespace RenneBex {
    /// <summary>
    /// The core implementation of the IWorkItem interface. This class should be subclassed
    /// in order to perform actions in the working thread, and to set a Result when finished.
    /// </summary>
    public abstract class BasicWorkItem : IWorkItem {
        /// <summary>
        /// The counter is shared by all work items and its increment is not atomic.
        /// </summary>
        static int _counterStatic = 0;

        int _tag;

        object _result;

        bool _isTerminated;
        bool _allowAbortUponExceedingTimeLimit;

        int _maxBusyTime;

        EventHandler _workDone;

        EventHandler _terminated;

        string _name;

        public abstract void DoWork();

        /// <summary>
        /// Function implementing IWorkItem. This function is called by the worker thread, which
        /// calls DoWork and then raises the WorkDone event.
        /// </summary>
        public void HandleWorkItem() {
            // WorkDone is not raised when DoWork throws.
            DoWork();
            if (_workDone != null) {
                _workDone(this, new EventArgs());
            }
        }

        /// <summary>
        /// A condition under which the work item should cease. The class variable _isTerminated
        /// should be checked frequently (eg: top of loops etc). The Terminated event
        /// is invoked if any method has subscribed.
        /// </summary>
        public void Terminate() {
            IsTerminated = true;
            if (_terminated != null) {
                _terminated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Getter/Setter pair for Result. Result does not have to be set
        /// </summary>
        public object Result {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>
        /// Constructor. Assigns a sequential name to the work item.
        /// </summary>
        protected BasicWorkItem()
            : this(false) {
            // Only the parameterless constructor assigns a name; the other leaves _name null.
            _name = (++_counterStatic).ToString() as string;
        }

        protected BasicWorkItem(bool allowAbortUponExceedingTimeLimit) {
            // -1 means there is no time limit.
            _maxBusyTime = -1;
            _allowAbortUponExceedingTimeLimit = allowAbortUponExceedingTimeLimit;
        }

        /// <summary>
        /// Raised after DoWork has finished.
        /// </summary>
        public event EventHandler WorkDone {
            add { _workDone += value; }
            remove { _workDone -= value; }
        }

        /// <summary>
        /// Raised when Terminate is called.
        /// </summary>
        public event EventHandler Terminated {
            add { _terminated += value; }
            remove { _terminated -= value; }
        }

        /// <summary>
        /// Tag getter/setter. This is an integer value which is useful as an identification key
        /// for the work item.
        /// </summary>
        public int Tag {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Termination flag getter/setter. This is set by Terminate.
        /// </summary>
        public bool IsTerminated {
            get { return _isTerminated; }
            protected set { _isTerminated = value; }
        }

        /// <summary>
        /// MaxBusyTime getter/setter. This is the number of ms the work item may take
        /// to complete its task. Setting a positive MaxBusyTime
        /// also sets AllowAbortUponExceedingTimeLimit to true
        /// </summary>
        public int MaxBusyTime {
            get { return _maxBusyTime; }
            // A zero or negative value leaves the abort permission unchanged, so it cannot be
            // switched back off here.
            set {
                _maxBusyTime = value;
                if (_maxBusyTime > 0) {
                    AllowAbortUponExceedingTimeLimit = true;
                }
            }
        }

        /// <summary>
        /// AllowAbortUponExceedingTimeLimit getter property
        /// </summary>
        public bool AllowAbortUponExceedingTimeLimit {
            get { return _allowAbortUponExceedingTimeLimit; }
            protected set { _allowAbortUponExceedingTimeLimit = value; }
        }

        /// <summary>
        /// ToString() function 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Returns the tag, not the sequential name, so items with the same tag print the same.
            return _tag.ToString() as string;
        }
    }
}
