/*
 * Checks how ScheduleTimerBase works out each job's next run time from its pcJobAction schedule
 * type, day flags and dates, and how its timer fires jobs and moves them on. Each test gets a
 * fresh timer composed through MEF from the plug-in folder, records every ElapsedEvent and
 * NextToRunEvent in _elapsed and _next, loads jobs made by Job, and reads back the ScheduledTime
 * entries. The private Timer_Elapsed and _Timer are reached by reflection, so a pass can be run or
 * inspected without waiting on the clock. Several checks depend on the hour the test runs, because
 * a job for the next day loads only from 22:00 on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TorlaBex.Library.Enums;
using TorlaBex.Library.Events;
using TorlaBex.Library.ModelsDB;
using Xunit;

namespace TorlaBex.Tests
{
    public class ScheduleTests : IDisposable
    {
        /// <summary>
        /// Filled from timer threads as well as the test thread, so every add is made under a lock
        /// on the list.
        /// </summary>
        readonly List<ScheduledTime> _elapsed = new List<ScheduledTime>();
        readonly List<ScheduledTime> _next = new List<ScheduledTime>();
        readonly ScheduleTimerBase _timer;
        /// <summary>
        /// Static so ids stay unique across the new instance xUnit makes for each test; Interlocked
        /// keeps the increment atomic.
        /// </summary>
        static int _ids;

        /// <summary>
        /// The timer as QuickRun joins it: its logger from MEF, its events subscribed.
        /// </summary>
        public ScheduleTests()
        {
            _timer = new ScheduleTimerBase(Environment.MachineName);
            AttributedModelServices.SatisfyImportsOnce(new CompositionContainer(new DirectoryCatalog(Helpers.PluginsPath)), _timer);
            _timer.ElapsedEvent += (s, a) => { lock (_elapsed) _elapsed.Add(a.EventTime); };
            _timer.NextToRunEvent += (s, a) => { lock (_next) _next.Add(a.EventTime); };
        }

        public void Dispose()
        {
            _timer.StopTimer();
            _timer.Dispose();
        }

        static pcJobAction Job(string strType, Action<pcJobAction> setup = null)
        {
            // The defaults make a job that runs every one unit, at 03:00, from today with no end
            // date. setup runs after them and can change any of them.
            var job = new pcJobAction { Id = Interlocked.Increment(ref _ids), name = strType, TypeSchedule = strType, EveryHowMany = 1, ScheduleHour = DateTime.Today.AddHours(3), StartDate = DateTime.Today, EndDate = DateTime.MaxValue };
            if (setup != null) setup(job);
            return job;
        }

        static void SetDay(pcJobAction job, DayOfWeek day)
        {
            // Sets the bool property named "day" plus the English day name, such as dayMonday. A
            // name with no such property gives null from GetProperty, and the call then throws.
            typeof(pcJobAction).GetProperty("day" + day).SetValue(job, true);
        }

        ScheduledTime Load(pcJobAction job)
        {
            // SingleOrDefault gives null when the timer did not schedule the job and throws if
            // more than one is listed. Each Load therefore expects at most this job to be
            // scheduled afterwards.
            _timer.AddAllTimedEvent(new List<pcJobAction> { job });
            return _timer.getScheduledJobs().SingleOrDefault();
        }

        [Theory]
        [InlineData("SCH_BYSECOND", 15)]
        [InlineData("SCH_BYMINUTE", 15 * 60)]
        [InlineData("SCH_HOURLY", 2 * 3600)]
        public void IntervalSchedules_RunEveryNUnitsFromMidnight(string strType, int iSeconds)
        {
            DateTime dtNow = DateTime.Now;
            // SCH_HOURLY runs every 2 hours and the others every 15 units, matching iSeconds of
            // 7200, 15 and 900.
            var st = Load(Job(strType, j => j.EveryHowMany = strType == "SCH_HOURLY" ? 2 : 15));

            Assert.InRange(st._NextRunDateTime, dtNow, dtNow.AddSeconds(iSeconds));
            // The next run must fall on a whole multiple of the interval counted from midnight.
            // For example, every 15 minutes loaded at 10:07 gives 10:15, which is 36900 seconds
            // after midnight and divisible by 900.
            Assert.Equal(0, (st._NextRunDateTime - st._NextRunDateTime.Date).Ticks % TimeSpan.FromSeconds(iSeconds).Ticks);
            // Loading raises NextToRunEvent once, with the same ScheduledTime object the timer
            // lists.
            Assert.Same(st, _next.Single());
        }

        [Fact]
        public void DailySchedule_RunsAtItsHour()
        {
            DateTime dtNow = DateTime.Now;
            // Only the time of day in ScheduleHour counts; its date is ignored.
            var st = Load(Job("SCH_DAILY", j => j.ScheduleHour = new DateTime(2001, 1, 1, 3, 30, 0)));
            Assert.Equal(new TimeSpan(3, 30, 0), st._NextRunDateTime.TimeOfDay);
            Assert.InRange(st._NextRunDateTime, dtNow, dtNow.AddDays(1));
        }

        /// <summary>
        /// DayOfWeek counts from Monday = 0.
        /// </summary>
        static int DayFromMonday(DateTime dt)
        {
            // Sunday, 0 in DayOfWeek, becomes 6, and Monday, 1, becomes 0.
            return ((int)dt.DayOfWeek + 6) % 7;
        }

        [Fact]
        public void WeeklySchedule_RunsOnItsDay()
        {
            DateTime dtNow = DateTime.Now;
            var st = Load(Job("SCH_WEEKLY", j => j.DayOfWeek = DayFromMonday(dtNow)));
            Assert.Equal(dtNow.DayOfWeek, st._NextRunDateTime.DayOfWeek);
            // The default ScheduleHour of 03:00 is kept, so once that hour has passed today, the
            // run falls on the same weekday next week.
            Assert.Equal(new TimeSpan(3, 0, 0), st._NextRunDateTime.TimeOfDay);
            Assert.InRange(st._NextRunDateTime, dtNow, dtNow.AddDays(7));

            // A weekly job for tomorrow's weekday loads only from 22:00 on.
            bool bLate = DateTime.Now.Hour > 21;
            Assert.Equal(bLate, Load(Job("SCH_WEEKLY", j => j.DayOfWeek = DayFromMonday(dtNow.AddDays(1)))) != null);
        }

        [Fact]
        public void MonthlySchedule_LoadsOnItsDateAndWaitsAMonthWithoutRunningEarly()
        {
            DateTime dtNow = DateTime.Now;
            // A date ten days off is not loaded, even with today's weekday set both as DayOfWeek
            // and as a day flag.
            Assert.Null(Load(Job("SCH_MONTHLYONDATE", j => { j.DateOfMonth = dtNow.AddDays(10).Day; j.DayOfWeek = DayFromMonday(dtNow); SetDay(j, dtNow.DayOfWeek); })));

            // Today's date at midnight has already passed, so the next run is a month from today
            // at 00:00.
            var st = Load(Job("SCH_MONTHLYONDATE", j => { j.DateOfMonth = dtNow.Day; j.ScheduleHour = new DateTime(2001, 1, 1); }));
            Assert.Equal(DateTime.Today.AddMonths(1), st._NextRunDateTime);

            // More than the timer can wait at once: it waits its longest and then runs nothing.
            var timer = (System.Timers.Timer)typeof(ScheduleTimerBase).GetField("_Timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_timer);
            Assert.True(timer.Enabled);
            // int.MaxValue milliseconds is about 24.8 days.
            Assert.Equal(int.MaxValue, timer.Interval);
            Elapse();
            Assert.Empty(_elapsed);
        }

        /// <summary>
        /// What the timer calls when it fires; false if it has not returned within two seconds.
        /// </summary>
        bool Elapse()
        {
            MethodInfo elapsed = typeof(ScheduleTimerBase).GetMethod("Timer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance);
            // Timer_Elapsed gets null for both sender and event args. It runs on a pool thread so
            // a pass that hangs can be timed out; if it throws, Wait rethrows that as an
            // AggregateException.
            return Task.Run(() => elapsed.Invoke(_timer, new object[] { null, null })).Wait(2000);
        }

        [Fact]
        public void Timer_EndsAPassWhenTheDueJobThrowsOrThereIsNoJob()
        {
            // This handler is added after the recording one from the constructor, and handlers run
            // in the order they were added, so the run is recorded before the throw.
            _timer.ElapsedEvent += (s, a) => { throw new InvalidOperationException("the job failed"); };
            var st = Load(Job("SCH_BYMINUTE", j => j.EveryHowMany = 60));
            // Putting the next run a second in the past makes the job due on the next pass.
            st._NextRunDateTime = DateTime.Now.AddSeconds(-1);

            Assert.True(Elapse());
            Assert.Same(st, _elapsed.Single());
            Assert.True(st._NextRunDateTime > DateTime.Now);

            // With no jobs left, the pass must still return.
            _timer.ClearJobs();
            Assert.True(Elapse());
        }

        [Fact]
        public void OnceSchedule_LoadsOnlyOnItsStartDate()
        {
            // A start date of yesterday keeps a SCH_ONCE job out.
            Assert.Null(Load(Job("SCH_ONCE", j => j.StartDate = DateTime.Today.AddDays(-1))));
            var st = Load(Job("SCH_ONCE"));
            Assert.Equal(EventTimeBase.Daily, st._Base);
        }

        [Fact]
        public void DayFlags_LoadAJobOnlyOnItsDaysOrLateTheDayBefore()
        {
            DateTime dtNow = DateTime.Now;
            // A flag for the day after tomorrow keeps the job out; a flag for today lets it in.
            Assert.Null(Load(Job("SCH_BYMINUTE", j => SetDay(j, dtNow.AddDays(2).DayOfWeek))));
            Assert.NotNull(Load(Job("SCH_BYMINUTE", j => SetDay(j, dtNow.DayOfWeek))));
            bool bLate = DateTime.Now.Hour > 21;
            Assert.Equal(bLate, Load(Job("SCH_DAILY", j => SetDay(j, dtNow.AddDays(1).DayOfWeek))) != null);
        }

        [Fact]
        public void Timer_FiresTheSoonestJobThenMovesItOn()
        {
            var st = Load(Job("SCH_BYSECOND", j => j.EveryHowMany = 2));
            DateTime dtFirst = st._NextRunDateTime;

            // Polls for up to 5 seconds (50 times 100 ms) until the job has fired and
            // NextToRunEvent has come twice: once on loading and once after the run.
            for (int i = 0; i < 50 && (_elapsed.Count == 0 || _next.Count < 2); i++)
                Thread.Sleep(100);

            Assert.Same(st, _elapsed.First());
            Assert.Equal(2, _next.Count(n => n == st));
            Assert.True(st._NextRunDateTime > dtFirst);
            Assert.True(st._LastRunTime >= dtFirst);
        }

        [Fact]
        public void STNextRunTime_AllowsTheStartOnlyTheFirstTimeAndKeepsToTheMonthsEnd()
        {
            var daily = new ScheduledTime("Daily", "10:00:00", null);
            DateTime dtAt = new DateTime(2026, 3, 4, 10, 0, 0);
            // A second argument of 1 lets the start time itself count as the next run. 0 needs a
            // later time, which pushes a 10:00 start to 10:00 the next day and also stores it in
            // _NextRunDateTime.
            Assert.Equal(dtAt, daily.STNextRunTime(dtAt, 1));
            Assert.Equal(dtAt.AddDays(1), daily.STNextRunTime(dtAt, 0));
            Assert.Equal(dtAt.AddDays(1), daily._NextRunDateTime);

            // Day 31 in a 30-day month gives the 30th. From the 31st past 08:00, the next month is
            // a 28-day February, which gives the 28th.
            var monthly = new ScheduledTime("Monthly", "31,08:00:00", null);
            Assert.Equal(new DateTime(2026, 11, 30, 8, 0, 0), monthly.STNextRunTime(new DateTime(2026, 11, 15), 0));
            Assert.Equal(new DateTime(2027, 2, 28, 8, 0, 0), monthly.STNextRunTime(new DateTime(2027, 1, 31, 9, 0, 0), 0));
        }

        [Fact]
        public void compareDBjobToTimerjob_AddsChangesAndRemovesJobs()
        {
            var changed = Job("SCH_BYMINUTE", j => j.EveryHowMany = 30);
            var same = Job("SCH_BYMINUTE", j => j.EveryHowMany = 30);
            _timer.AddAllTimedEvent(new List<pcJobAction> { changed, same });
            DateTime dtKept = DateTime.Now.AddDays(3);
            // Moving same's next run three days out shows later whether its ScheduledTime was kept
            // or rebuilt.
            _timer.getScheduledJobs().Single(s => s._JobAction == same)._NextRunDateTime = dtKept;

            // The same jobs as were loaded give false, because nothing changed.
            Assert.False(_timer.compareDBjobToTimerjob(new List<pcJobAction> { changed, same }));

            // fromDb carries changed's Id with a new interval, so it counts as an edit; added has
            // a new Id.
            var fromDb = Job("SCH_BYMINUTE", j => { j.Id = changed.Id; j.EveryHowMany = 7; });
            var added = Job("SCH_BYMINUTE");
            Assert.True(_timer.compareDBjobToTimerjob(new List<pcJobAction> { fromDb, same, added }));
            var jobs = _timer.getScheduledJobs();
            // Existing jobs keep their place and new ones go at the end. changed's own pcJobAction
            // object takes the interval of 7 and its next run is realigned to 7-minute steps from
            // midnight, while same keeps dtKept.
            Assert.Equal(new[] { changed.Id, same.Id, added.Id }, jobs.Select(s => s._JobAction.Id));
            Assert.Equal(7, changed.EveryHowMany);
            Assert.Equal(0, (jobs[0]._NextRunDateTime - jobs[0]._NextRunDateTime.Date).Ticks % TimeSpan.FromMinutes(7).Ticks);
            Assert.Equal(dtKept, jobs[1]._NextRunDateTime);
            Assert.NotEqual(DateTime.MinValue, jobs[2]._NextRunDateTime);

            // A job missing from the list is dropped.
            Assert.True(_timer.compareDBjobToTimerjob(new List<pcJobAction> { fromDb, added }));
            Assert.Equal(new[] { changed.Id, added.Id }, _timer.getScheduledJobs().Select(s => s._JobAction.Id));
        }
    }
}
