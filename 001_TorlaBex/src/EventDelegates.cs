/*
 * Delegate signatures for the scheduler's error, timer-elapsed and next-job-to-run events, each
 * taking the sender and an event argument.
 */
using System.ServiceProcess;
using TorlaBex.Library.Events;


namespace TorlaBex
{
  public delegate void ExceptionDelegate(object sender, ExceptionEventArgs e);
  public delegate void TimerElapsedDelegate(object sender, ScheduledEventArg Args);
  public delegate void NextJobToRunDelegate(object sender, ScheduledEventArg Args);
}
