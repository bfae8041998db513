/*
 * Schedules job records on one one-shot System.Timers.Timer and raises events as they fall due.
 * DecodeAndLoadRecord turns each pcJobAction into a ScheduledTime, keeping it only when its
 * schedule type and day filters admit it for today or late the evening before, and
 * AddAllTimedEvent loads a batch and starts the timer. QueueNextEvent picks the job with the
 * earliest next run time and arms the timer for that gap. Timer_Elapsed runs one due job through
 * ElapsedEvent, reschedules it and calls QueueNextEvent again, so each tick arms the next one.
 * compareDBjobToTimerjob reconciles the in-memory jobs with a fresh set of records, and the shared
 * _Jobs, _chosen and objLog are used by all of these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.ComponentModel.Composition;

using System.Threading;
using TorlaBex.Library.Events;
using TorlaBex.Library.Enums;
using TorlaBex.Library.ModelsDB;
using TorlaBex.Library.Interfaces;

namespace TorlaBex
{
  public class ScheduleTimerBase : IDisposable
  {
    /// <summary>
    /// Filled by MEF composition, and with AllowDefault false, composition fails when no IfLogger
    /// export exists. Nearly every method writes through it, so it must be composed before jobs are
    /// added or the timer started.
    /// </summary>
    [Import(typeof(IfLogger), AllowRecomposition = true, AllowDefault = false)]
    public IfLogger objLog
    {
      get ;
      set ;
    }

    /// <summary>
    /// Raised only through OnError, which discards any exception thrown by a handler.
    /// </summary>
    public event ExceptionDelegate ErrorEvent;
    /// <summary>
    /// Raised once for each job run in Timer_Elapsed, with no null check, so a handler must be
    /// attached before the timer first fires.
    /// </summary>
    public event TimerElapsedDelegate ElapsedEvent;
    /// <summary>
    /// Raised with no null check, both from QueueNextEvent for each job found due and after each
    /// run, so a handler must be attached before STBStart or AddAllTimedEvent.
    /// </summary>
    public event NextJobToRunDelegate NextToRunEvent;

    private string _ComputerName;               // The Computer Name withing the Timer
    private System.Timers.Timer _Timer;         // The timer element
    private List<ScheduledTime> _Jobs;          // Current Jobs
    private DateTime _LastTime;                 // Last time the timer went off
    /// <summary>
    /// Set by QueueNextEvent and read by Timer_Elapsed: a job runs only when its next run time
    /// equals this job's next run time.
    /// </summary>
    private ScheduledTime _chosen;              // the current chosen job for the timer
    /// <summary>
    /// Set whenever DecodeAndLoadRecord accepts a record, and read by AddAllTimedEvent to decide
    /// whether to start the timer.
    /// </summary>
    private bool _AnyJobsAdded = false;

    /// <summary>
    /// Create the timer
    /// </summary>
    public ScheduleTimerBase(string strComputerName)
    {
      _Timer = new System.Timers.Timer();
      // With AutoReset off, the timer fires once per Start, and Timer_Elapsed re-arms it through
      // QueueNextEvent, so each interval is worked out afresh from the job list.
      _Timer.AutoReset = false;
      _Timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);

      // Holds DateTime.MaxValue until the timer is started or the jobs are cleared.
      _LastTime = DateTime.MaxValue;
      _Jobs = new List<ScheduledTime>();
      _AnyJobsAdded = false;

      _ComputerName = strComputerName;
    }

    /// <summary>
    /// Add to the list of timed Events
    /// </summary>
    /// <param name="objitem">item to add</param>
    public ScheduledTime AddTimedEvent(pcJobAction objitem)
    {
      // The flag is set even when DecodeAndLoadRecord rejects the record.
      _AnyJobsAdded = true;
      ScheduledTime objTime = null;

      string strMessage = string.Format("ScheduleTimerBase.AddTimedEvent");
      objLog.WriteLine(strMessage);

      strMessage = string.Format("Loading Job from DB {0}, {1}, {2}, {3} ",objitem.Id, objitem.name, objitem.ScheduleHour, objitem.EveryHowMany);
      objLog.WriteLine(strMessage);
      // When the record is rejected, the result is the "Off" placeholder with a null job action,
      // which is not in _Jobs. This method never starts or requeues the timer.
      objTime = DecodeAndLoadRecord(objitem);

      return objTime;
    }

    /// <summary>
    /// Add all time elements
    /// </summary>
    /// <param name="actiondata">What was found</param>
    public void AddAllTimedEvent(List<pcJobAction> actiondata)
    {
      // Replaces the list outright, so earlier jobs are dropped. A timer that is already running
      // is not stopped and will next see the new list.
      _Jobs = new List<ScheduledTime>();
      _AnyJobsAdded = false;
      ScheduledTime objTime = null;

      string strMessage = string.Format("ScheduleTimerBase.AddAllTimedEvent");
      objLog.WriteLine(strMessage);

      foreach (pcJobAction item in actiondata)
      {
        strMessage = string.Format("Loading Job from DB {0}, {1}, {2}, {3} ", item.Id, item.name, item.ScheduleHour, item.EveryHowMany);
        objLog.WriteLine(strMessage);
        objTime = DecodeAndLoadRecord(item);
      }

      objLog.WriteLine("Starting the timer.");
      // If no record was accepted, for example an empty list or no job due today, the timer stays
      // idle.
      if (_AnyJobsAdded)
      {
        STBStart();
      }
    }

    /// <summary>
    /// Clear the jobs
    /// </summary>
    public void ClearJobs()
    {
      _LastTime = DateTime.Now;
      _AnyJobsAdded = false;

      // Clearing _chosen means the next QueueNextEvent picks a job afresh. The timer itself is not
      // stopped here; Reset stops it first.
      _chosen = null;
      _Jobs.Clear();
    }

    /// <summary>
    /// Get a list of the current scheduled events
    /// </summary>
    /// <returns></returns>
    public List<ScheduledTime> getScheduledJobs()
    {
      // A shallow copy: callers may change the returned list without touching _Jobs, but the
      // ScheduledTime objects are shared.
      List<ScheduledTime> lstCopyJobs = new List<ScheduledTime>();

      foreach (ScheduledTime item in _Jobs)
      {
        lstCopyJobs.Add(item);
      }
      return lstCopyJobs;
    }

    /// <summary>
    /// Remove a job
    /// </summary>
    /// <param name="objTime"></param>
    public void RemoveJob(ScheduledTime objTime)
    {
      // Matches by job action Id, then removes the passed-in object itself.
      foreach (ScheduledTime item in _Jobs)
      {
        if (item._JobAction.Id == objTime._JobAction.Id)
        {
          _Jobs.Remove(objTime);
          // Leaving the loop right after Remove is required, since enumerating a List after it has
          // been modified throws.
          break;
        }
      }
    }

   
    // Timer Methods
    /// <summary>
    /// Queue the next event
    /// </summary>
    /// <param name="inStartTime"></param>
    /// <remarks>The Set Function for Next Start Time</remarks>
    public void QueueNextEvent(DateTime inStartTime)
    {
      // Overwrites _LastTime with the base time used for this queueing pass.
      _LastTime = inStartTime;

      DateTime eventTime = DateTime.MaxValue;
      string strMessage = string.Format("ScheduledTimerBase.QueueNextEvent inStartTime: {0} ",inStartTime);
      objLog.WriteLine(strMessage);

      DateTime thisTime;
      // Example: at 10:00:00 with jobs next due at 10:05 and 10:02, the 10:02 job becomes _chosen
      // and the timer is set to 120000 ms.
      foreach (ScheduledTime objTime in _Jobs)
      {
        // Get the next starting time from the job
        if (objTime._NextRunDateTime <= DateTime.Now)
        {
          // Should run
          if (objTime._NextRunDateTime == DateTime.MinValue)
          {
            // First time
            thisTime = objTime.STNextRunTime(inStartTime, 1);
          }
          else
          {
            // Time has passed
            thisTime = objTime.STNextRunTime(inStartTime, 0);
          }

          // Raised for every job found due during this pass, not only for the one finally chosen.
          NextToRunEvent(this, new ScheduledEventArg(objTime));
        }
        else
        {
          // The item has already been rescheduled
          thisTime = objTime._NextRunDateTime;
        }

        // With a strict comparison, the first job in list order wins when two share the earliest
        // time.
        if (thisTime < eventTime)
        {
          _chosen = objTime;
          eventTime = thisTime;
        }
      }

      strMessage = string.Format("QueueNextEvent FINAL Chosen as lesser ID: {0} [{1}], at {2}",_chosen._JobAction.Id ,_chosen._JobAction.name ,eventTime);
      objLog.WriteLine(strMessage);

      // Measured from inStartTime, not from the current clock, so time spent in this loop makes
      // the timer fire slightly late.
      TimeSpan timeToEvent = eventTime - inStartTime;

      // Check timer bounds
      if (timeToEvent.TotalMilliseconds <= 0)
      {
        // A job already due, or due at exactly inStartTime, gives zero or a negative gap. The
        // timer then waits MAX_INTERVAL (one minute) instead of firing at once.
        timeToEvent = MAX_INTERVAL;
      }
      // The timer takes at most Int32.MaxValue ms (about 24.8 days), as a monthly job may need
      // more; it then fires early, runs nothing and is queued again.
      if (timeToEvent.TotalMilliseconds > int.MaxValue)
      {
        timeToEvent = TimeSpan.FromMilliseconds(int.MaxValue);
      }

      // Interval must be greater than zero and no more than Int32.MaxValue, which the two checks
      // above ensure.
      _Timer.Interval = timeToEvent.TotalMilliseconds;
      _Timer.Start();
    }

    /// <summary>
    /// Returns the live list, unlike getScheduledJobs, so callers can change the scheduler's own
    /// jobs through it.
    /// </summary>
    public List<ScheduledTime> TJLJobs
    {
      get
      {
        return _Jobs;
      }
    }

    /// <summary>
    /// Start the timer
    /// </summary>
    /// <see cref="QueueNextEvent" />
    public void STBStart()
    {
      _LastTime = DateTime.Now;
      // Queues from the current time, so jobs already due are rescheduled from now.
      QueueNextEvent(_LastTime);
    }

    /// <summary>
    /// Stop the time
    /// </summary>
    public void StopTimer()
    {
      // Only stops the timer; the jobs and _chosen are kept, and STBStart or QueueNextEvent
      // re-arms it.
      _Timer.Stop();
    }

    #region Event Logic

    /// <summary>
    /// Check for any errors.
    /// </summary>
    /// <param name="eventTime"></param>
    /// <param name="job"></param>
    /// <param name="e"></param>
    private void OnError( DateTime eventTime, ScheduledTime job, Exception e)
    {
      // The eventTime argument is not passed on; handlers receive only the job, which is null for
      // errors outside a single job, and the exception.
      if (ErrorEvent != null)
      {
        try
        {
          ErrorEvent(this, new ExceptionEventArgs(job, e));
        }
        catch (Exception )
        {
          // supress all unhandled exc. from user code
        }
      }
    }


    /// <summary>
    /// Timer Event Handlers
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Every job in the foreach clears retry, one that throws too, so the do-while ends after one
      // pass: a job that throws is not run again at once but queued again below.
      bool retry = true;
      // Elapsed is raised on a thread-pool thread, since no SynchronizingObject is set. Any
      // exception is logged and reported as an error with no job.
      try
      {
        // stop the timer
        _Timer.Stop();

        // Get the current time
        DateTime LastTime = DateTime.Now;
        // A null or empty list skips the rescheduling step, so the timer stays stopped.
        if (_Jobs == null || _Jobs.Count == 0)
          return;

        // Find the next job(s) to run
        do
        {
          // Iterates the live list, so an ElapsedEvent or NextToRunEvent handler that adds or
          // removes jobs makes the next MoveNext throw, which is caught by the outer handler.
          foreach (ScheduledTime objTime in TJLJobs)
          {
            try
            {
              // Loop through the jobs, running the first one due at the chosen time once it has come
              if ((objTime._NextRunDateTime == _chosen._NextRunDateTime) && objTime._NextRunDateTime <= DateTime.Now)
              {
                // Should run
                string strMessage = string.Format("Running Job ID:{0} [{1}]", objTime._JobAction.Id, objTime._JobAction.name);
                objLog.WriteLine(strMessage);
                // The run time is stamped before the handler is raised. The next run time is then
                // computed from the clock after the handler returns, so a slow handler pushes the
                // job's next run later.
                objTime._LastRunTime = DateTime.Now;
                _LastTime = DateTime.Now;
                ElapsedEvent(this, new ScheduledEventArg(objTime));
                objTime._NextRunDateTime = objTime.STNextRunTime(DateTime.Now, 0);
                // Announces the new next run time once the job has been rescheduled.
                NextToRunEvent(this, new ScheduledEventArg(objTime));

                retry = false;
                break;
              }
              retry = false;
            }
            catch (Exception err)
            {
              // Log the error.
              objLog.WriteError(0, "Timer_Elapsed ID:" + objTime._JobAction.Id + " Error:" + err.Message + System.Environment.NewLine + err.StackTrace);
              OnError(DateTime.Now, objTime, err);
              retry = false;
            }
          } // end foreach
        } while (retry);

         // Queues from the time captured at the start of the tick, not after the job ran.
         QueueNextEvent(LastTime); // set the next timer
      }
      catch (Exception err)
      {
        // Log the error.
        objLog.WriteError(0, "Timer_Elapsed  Error:" + err.Message + System.Environment.NewLine + err.StackTrace);
        // Reaching here, for example when QueueNextEvent fails, leaves the one-shot timer stopped
        // until something re-arms it.
        OnError(DateTime.Now, null, err);
      }
    }
    #endregion

    #region IDisposable Members
    public void Dispose()
    {
      // Disposes only the timer; the events and the job list stay as they are.
      if (_Timer != null)
        _Timer.Dispose();
    }
    #endregion

    /// <summary>
    /// Removes the first timer job whose Id is not among the given records, then stops. Example:
    /// timer Ids 3, 5, 7 against records 3, 7 removes 5 and returns true. If both 5 and 7 are
    /// missing, only 5 is removed in this call.
    /// </summary>
    private bool compareTimerjobToDBjob(List<pcJobAction> jobsfromdb)
    {
      bool JobFound = false;
      bool oneJobDeleted = false;
      string strMessage = "";

      foreach (ScheduledTime objTime in _Jobs)
      {
        JobFound = false;
        foreach (pcJobAction objJobFromDB in jobsfromdb)
        {
          if (objJobFromDB.Id == objTime._JobAction.Id)
          {
            JobFound = true;
          }
        }

        if (JobFound == false)
        {
          oneJobDeleted = true;
          strMessage = string.Format("Job {0} [{1}] was found to be disabled in the database.  Removing the job from the timer.", objTime._JobAction.Id, objTime._JobAction.name) ;
          objLog.WriteLine(strMessage);
          RemoveJob(objTime);
          // The break is needed because RemoveJob has just changed _Jobs while this foreach is
          // enumerating it.
          break;
        }
      }
      return oneJobDeleted;
    }

    /// <summary>
    /// For each record, it finds the timer job with the same Id and copies every differing schedule
    /// field into that job's action in place. Records with no match are added, and timer jobs with
    /// no record are removed. It returns true when anything was updated, added or removed. The
    /// timer is not re-armed here; callers must queue again to act on the changes.
    /// </summary>
    public bool compareDBjobToTimerjob(List<pcJobAction> jobsfromdb)
    {
      bool JobFound = false;
      bool anyItemChanged = false;
      bool anyOneJobNew = false;
      bool anyOneJobDeleted = false;
      bool anySomethingDifferent = false;
      string strMessage = "";

      objLog.WriteLine("Looping through all the jobs in the database, and seeing if any jobs in the timer need to change.");
      ////scan through all the jobs in the database and see which ones have to be updated.
      foreach (pcJobAction objJobFromDB in jobsfromdb)
      {
        JobFound = false;
        anyItemChanged = false;
        foreach (ScheduledTime objTime in _Jobs)
        {
          if (objJobFromDB.Id == objTime._JobAction.Id)
          {
            JobFound = true;

            if (objJobFromDB.DateOfMonth != objTime._JobAction.DateOfMonth)
            {
              anyItemChanged = true;
              objTime._JobAction.DateOfMonth = objJobFromDB.DateOfMonth;
            }
            if (objJobFromDB.dayFriday != objTime._JobAction.dayFriday)
            {
              anyItemChanged = true;
              objTime._JobAction.dayFriday = objJobFromDB.dayFriday;
            }
            if (objJobFromDB.dayMonday != objTime._JobAction.dayMonday)
            {
              anyItemChanged = true;
              objTime._JobAction.dayMonday = objJobFromDB.dayMonday;
            }
            if (objJobFromDB.DayOfWeek != objTime._JobAction.DayOfWeek)
            {
              anyItemChanged = true;
              objTime._JobAction.DayOfWeek = objJobFromDB.DayOfWeek;
            }
            if (objJobFromDB.daySaturday != objTime._JobAction.daySaturday)
            {
              anyItemChanged = true;
              objTime._JobAction.daySaturday = objJobFromDB.daySaturday;
            }
            if (objJobFromDB.daySunday != objTime._JobAction.daySunday)
            {
              anyItemChanged = true;
              objTime._JobAction.daySunday = objJobFromDB.daySunday;
            }
            if (objJobFromDB.dayThursday != objTime._JobAction.dayThursday)
            {
              anyItemChanged = true;
              objTime._JobAction.dayThursday = objJobFromDB.dayThursday;
            }
            if (objJobFromDB.dayTuesday != objTime._JobAction.dayTuesday)
            {
              anyItemChanged = true;
              objTime._JobAction.dayTuesday = objJobFromDB.dayTuesday;
            }
            if (objJobFromDB.dayWednesday != objTime._JobAction.dayWednesday)
            {
              anyItemChanged = true;
              objTime._JobAction.dayWednesday = objJobFromDB.dayWednesday;
            }
            if (objJobFromDB.EndDate != objTime._JobAction.EndDate)
            {
              anyItemChanged = true;
              objTime._JobAction.EndDate = objJobFromDB.EndDate;
            }
            if (objJobFromDB.EveryHowMany != objTime._JobAction.EveryHowMany)
            {
              anyItemChanged = true;
              objTime._JobAction.EveryHowMany = objJobFromDB.EveryHowMany;
            }
            if (objJobFromDB.ScheduleHour != objTime._JobAction.ScheduleHour)
            {
              anyItemChanged = true;
              objTime._JobAction.ScheduleHour = objJobFromDB.ScheduleHour;
            }
            if (objJobFromDB.StartDate != objTime._JobAction.StartDate)
            {
              anyItemChanged = true;
              objTime._JobAction.StartDate = objJobFromDB.StartDate;
            }
            if (objJobFromDB.TypeSchedule != objTime._JobAction.TypeSchedule )
            {
              anyItemChanged = true;
              objTime._JobAction.TypeSchedule = objJobFromDB.TypeSchedule;
            }

            if (anyItemChanged)
            {
              strMessage = string.Format("Job {0}  [{1}] was updated.", objJobFromDB.Id, objJobFromDB.name);
              objLog.WriteLine(strMessage);
              // Updates also set anyOneJobNew, so the return value does not tell an update from an
              // addition. The next run time is recomputed from now.
              anyOneJobNew = true;

              // recalculate the next run time.

              objTime.STNextRunTime(DateTime.Now, 1);
            }
          }
        }

        if (JobFound == false)
        {
          strMessage = string.Format("Adding Job {0} [{1}] to the timer."  , objJobFromDB.Id, objJobFromDB.name);
          objLog.WriteLine(strMessage);
          // add a JobTime for this.
          anyOneJobNew = true;
          // AddTimedEvent may reject the record for today and return the "Off" placeholder. The
          // next run time is recomputed only when the entry's time base is not Default.
          ScheduledTime objScheduledtime = AddTimedEvent(objJobFromDB);
          // see if the time base has been set
          if (objScheduledtime._Base != EventTimeBase.Default )
            objScheduledtime.STNextRunTime(DateTime.Now, 1);

        }
      } // end loop through jobs from the database.

      // Runs after the additions, so a record added above is never treated as missing. At most one
      // job is removed per call.
      anyOneJobDeleted = compareTimerjobToDBjob(jobsfromdb);

      if (anyOneJobNew || anyOneJobDeleted)
      {
        anySomethingDifferent = true;

        strMessage = string.Format("Changes found between the Database records and the Timer.  Acquiring and scheduling the next job to fire.");
        objLog.WriteLine(strMessage);
      }

      return anySomethingDifferent;
    }

    /// <summary>
    /// Dispatches on TypeSchedule. A type it does not recognise, or a record not due under its day
    /// rules, leaves the "Off" placeholder as the result and adds nothing to _Jobs.
    /// </summary>
    private ScheduledTime DecodeAndLoadRecord(pcJobAction objitem)
    {
      ScheduledTime objTime = new ScheduledTime("Off", "0", null);
      bool SchedulerOn = false;

      // Runs first so that a DayOfWeek of 1 to 6 sets a day flag, which DayFieldsUsed below then
      // sees.
      ParseDayOfWeekField(objitem);

      switch (objitem.TypeSchedule)
      {
        case "SCH_BYSECOND":
          
          // When any day flag is set, the job loads only on a flagged day, or from 22:00 on the
          // day before one. Without flags it always loads.
          if (DayFieldsUsed(objitem))
          {
            if (isToday(objitem) || itsPrettyClose(objitem))
              SchedulerOn = true;
          }
          else
            SchedulerOn = true;

          if (SchedulerOn == true)
          {
            _AnyJobsAdded = true;
            // The interval is passed as "EveryHowMany,0"; for example, 15 gives "15,0".
            objTime = new ScheduledTime("BySecond", objitem.EveryHowMany + ",0", objitem);
            _Jobs.Add(objTime);
          }
          break;

        case "SCH_BYMINUTE":

          if (DayFieldsUsed(objitem))
          {
            if (isToday(objitem) || itsPrettyClose(objitem))
              SchedulerOn = true;
          }
          else
            SchedulerOn = true;

          if (SchedulerOn == true)
          {
            _AnyJobsAdded = true;
            objTime = new ScheduledTime("ByMinute", objitem.EveryHowMany + ",0", objitem);
            _Jobs.Add(objTime);
          }
          break;

        case "SCH_HOURLY":

          if (DayFieldsUsed(objitem))
          {
            if (isToday(objitem) || itsPrettyClose(objitem))
              SchedulerOn = true;
          }
          else
            SchedulerOn = true;
          
          
          if (SchedulerOn == true)
          {
            objTime = new ScheduledTime("Hourly", objitem.EveryHowMany + ",0", objitem);
            _Jobs.Add(objTime);
            _AnyJobsAdded = true;
          }
          break;

        case "SCH_DAILY":

          if (DayFieldsUsed(objitem))
          {
            if (isToday(objitem) || itsPrettyClose(objitem))
              SchedulerOn = true;
          }
          else
            SchedulerOn = true;

          if (SchedulerOn == true)
          {
            // Passes only the time of day; for example, a ScheduleHour of 14:30 gives "14:30:00".
            objTime = new ScheduledTime("Daily", objitem.ScheduleHour.TimeOfDay.ToString(), objitem);
            _Jobs.Add(objTime);
            _AnyJobsAdded = true;
          }

          break;

        case "SCH_WEEKLY":
          // Weekly jobs always go through the day check, with no flag-free case.
          if ((isToday(objitem)) || (itsPrettyClose(objitem)))
          {
            // For example, DayOfWeek 2 at 08:00 gives "2,08:00:00".
            objTime = new ScheduledTime("Weekly", objitem.DayOfWeek + "," + objitem.ScheduleHour.TimeOfDay.ToString(), objitem);
            _Jobs.Add(objTime);
            _AnyJobsAdded = true;
          }

          break;

        case "SCH_MONTHLYONDATE":
          // Monthly jobs are checked by date: on their date, or on the day before after 21:59.
          if ((DateTime.Now.Day == objitem.DateOfMonth) || (DateTime.Now.AddDays(1).Day == objitem.DateOfMonth && DateTime.Now.Hour > 21))
          {
            // For example, DateOfMonth 15 at 06:00 gives "15,06:00:00".
            objTime = new ScheduledTime("Monthly", objitem.DateOfMonth + "," + objitem.ScheduleHour.TimeOfDay.ToString(), objitem);
            _Jobs.Add(objTime);
            _AnyJobsAdded = true;
          }

          break;

        case "SCH_ONCE":

          // A one-off job loads only on its StartDate, and is then scheduled as a daily entry at
          // ScheduleHour.
          if (System.DateTime.Compare(DateTime.Now.Date,objitem.StartDate.Date)==0)
          {
            objTime = new ScheduledTime("Daily", objitem.ScheduleHour.TimeOfDay.ToString(), objitem);
            _Jobs.Add(objTime);
            _AnyJobsAdded = true;
          }

          break;
      }
      return objTime;
    }

    /// <summary>
    /// Walks the exception and each InnerException in turn, adding the message, stack trace and a
    /// dashed separator for each level to strMessage.
    /// </summary>
    private void _Error(object Sender, ExceptionEventArgs Args)
    {
      string strMessage = "";
      // enumerate the exceptions
      for (Exception ex = Args.Error; ex != null; ex = ex.InnerException)
      {
        strMessage = strMessage + ex.Message + System.Environment.NewLine +  ex.StackTrace + System.Environment.NewLine + "-----------------------------" + System.Environment.NewLine;
      }
    }
    /// <summary>
    /// True when at least one of the seven day flags is set.
    /// </summary>
    private bool DayFieldsUsed(pcJobAction objitem)
    {
      if (objitem.dayFriday || objitem.dayMonday || objitem.daySaturday || objitem.daySunday|| objitem.dayThursday || objitem.dayTuesday || objitem.dayWednesday)
      {
        return true;
      }
      else
        return false;
    }
    /// <summary>
    /// Tests whether today is a run day, from either the day flag for today or DayOfWeek counted
    /// from Monday as 0. For example, on a Sunday, daySunday or DayOfWeek 6 matches. On a Monday,
    /// DayOfWeek 0 counts only for SCH_WEEKLY.
    /// </summary>
    private bool isToday(pcJobAction objitem)
    {
      //check if this would be the day to run
      if ((int)System.DateTime.Now.DayOfWeek == (int)0 && (objitem.daySunday || objitem.DayOfWeek == (int)6))
      {
        return true;
      }
      else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Monday && (objitem.dayMonday || (objitem.DayOfWeek == (int)0 && objitem.TypeSchedule == "SCH_WEEKLY")))
      {
        return true;
      }
      else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Tuesday && (objitem.dayTuesday ||  objitem.DayOfWeek == (int)1))
      {
        return true;
      }
      else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Wednesday && (objitem.dayWednesday ||  objitem.DayOfWeek == (int)2))
      {
          return true;
      }
      else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Thursday && (objitem.dayThursday ||  objitem.DayOfWeek == (int)3))
      {
        return true;
      }
      else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Friday && (objitem.dayFriday ||  objitem.DayOfWeek == (int)4))
      {
        return true;
      }
      else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Saturday && (objitem.daySaturday ||  objitem.DayOfWeek == (int)5))
      {
        return true;
      }
      else
        return false;
    }
    /// <summary>
    /// Checks the same two sources for tomorrow instead of today. For example, on a Tuesday,
    /// dayWednesday or DayOfWeek 2 matches.
    /// </summary>
    private bool itsPrettyClose(pcJobAction objitem)
    {
      //will return true if within 2hr of day (tomorrow)
      bool todayIs = false;
      //today part
      if ((int)System.DateTime.Now.DayOfWeek == (int)0 && (objitem.dayMonday || (objitem.DayOfWeek == (int)0 && objitem.TypeSchedule == "SCH_WEEKLY")))
      {
        todayIs = true;
      }
      if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Monday && (objitem.dayTuesday || objitem.DayOfWeek == (int)1))
      {
        todayIs = true;
      }
      if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Tuesday && (objitem.dayWednesday || objitem.DayOfWeek == (int)2))
      {
        todayIs = true;
      }
      if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Wednesday && (objitem.dayThursday || objitem.DayOfWeek == (int)3))
      {
        todayIs = true;
      }
      if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Thursday && (objitem.dayFriday || objitem.DayOfWeek == (int)4))
      {
        todayIs = true;
      }
      if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Friday && (objitem.daySaturday ||  objitem.DayOfWeek== (int)5))
      {
        todayIs = true;
      }
      if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Saturday && (objitem.daySunday || objitem.DayOfWeek == (int)6))
      {
        todayIs = true;
      }
      //check if its close to midnight - start timer for run
      if (todayIs)
      {
        // Hour > 21 admits only 22:00 to 23:59. For example, Tuesday at 22:30 with dayWednesday
        // set gives true, but at 21:45 it gives false.
        if (System.DateTime.Now.Hour > 21)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The fallback wait of one minute used by QueueNextEvent when the computed gap is zero or
    /// negative.
    /// </summary>
    private static TimeSpan MAX_INTERVAL = new TimeSpan(0, 1, 0);

    public void Reset()
    {
      string strMessage = string.Format("ScheduleTimerBase.Reset");
      objLog.WriteLine(strMessage);

      // The timer is stopped before the list is cleared. Nothing runs again until jobs are loaded
      // and the timer is started.
      StopTimer();
      ClearJobs();
    }

    private void ParseDayOfWeekField(pcJobAction objitem)
    {
      // DayOfWeek counts from Monday = 0, as isToday reads it. A value of 0 is skipped by the
      // guard, so Monday never sets a flag here, and case 0 is never reached.
      if (objitem.DayOfWeek > (int)0)
      {
        // Sets the flag for the given day, for example 2 sets dayWednesday. Values above 6 set
        // nothing.
        switch (objitem.DayOfWeek)
        {
          case 0:
            objitem.dayMonday = true;
            break;
          case 1:
            objitem.dayTuesday = true;
            break;
          case 2:
            objitem.dayWednesday = true;
            break;
          case 3:
            objitem.dayThursday = true;
            break;
          case 4:
            objitem.dayFriday = true;
            break;
          case 5:
            objitem.daySaturday = true;
            break;
          case 6:
            objitem.daySunday = true;
            break;
        }
      }
    }
  }
   
  
}
