using System;

namespace StrumxCommon.Events.Interfaces
{
    /// <summary>
    /// The end of a long task: what it worked on and the error it ended with, if any.
    /// </summary>
    public interface IProgressCompletedEventArgs<TPayload, TException> where TException : Exception
    {
        /// <summary>
        /// What the task worked on, e.g. the stream written.
        /// </summary>
        TPayload Payload { get; }

        /// <summary>
        /// The error the task ended with, or null.
        /// </summary>
        TException Exception { get; }
    }
}

namespace StrumxCommon.Events
{
    using StrumxCommon.Events.Interfaces;

    /// <summary>
    /// The end of a long task.
    /// </summary>
    public class ProgressCompletedEventArgs<TPayload, TException> : EventArgs, IProgressCompletedEventArgs<TPayload, TException>
        where TException : Exception
    {
        /// <summary>
        /// The end of a task that worked on payload, with its error or null.
        /// </summary>
        public ProgressCompletedEventArgs(TPayload payload, TException exception)
        {
            Payload = payload;
            Exception = exception;
        }

        /// <summary>
        /// What the task worked on.
        /// </summary>
        public TPayload Payload { get; private set; }

        /// <summary>
        /// The error the task ended with, or null.
        /// </summary>
        public TException Exception { get; private set; }
    }
}
