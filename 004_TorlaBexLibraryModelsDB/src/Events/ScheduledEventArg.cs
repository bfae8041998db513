using System;

namespace TorlaBex.Library.Events
{
    /// <summary>
    /// Carries the scheduled job that the timer ran or rescheduled.
    /// </summary>
    public class ScheduledEventArg : EventArgs
    {
        public ScheduledTime EventTime;

        public ScheduledEventArg(ScheduledTime objTime)
        {
            EventTime = objTime;
        }
    }

    /// <summary>
    /// Carries the failing job, or null outside a job, and the exception.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ScheduledTime Job;
        public Exception Error;

        public ExceptionEventArgs(ScheduledTime objJob, Exception e)
        {
            Job = objJob;
            Error = e;
        }
    }
}
