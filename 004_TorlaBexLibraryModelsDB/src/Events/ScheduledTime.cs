using System;
using TorlaBex.Library.Enums;
using TorlaBex.Library.ModelsDB;

namespace TorlaBex.Library.Events
{
    /// <summary>
    /// One job in the schedule timer and the rule that gives its run times. BySecond, ByMinute and
    /// Hourly run every N units counted from midnight (offset "N,0"); Daily runs at a time of day
    /// ("hh:mm:ss"); Weekly on day d, 0 = Monday, and Monthly on date d ("d,hh:mm:ss"), on the
    /// month's last day when the month has no date d.
    /// </summary>
    public class ScheduledTime
    {
        public pcJobAction _JobAction;
        public DateTime _NextRunDateTime;
        public DateTime _LastRunTime;
        public EventTimeBase _Base;

        private int _Number;        // N of the interval, the day of the week, or the date of the month
        private TimeSpan _Time;     // the time of day

        public ScheduledTime(string strBase, string strOffset, pcJobAction objJobAction)
        {
            _JobAction = objJobAction;
            _Base = (strBase == "Off") ? EventTimeBase.Default : (EventTimeBase)Enum.Parse(typeof(EventTimeBase), strBase);

            string[] aOffset = strOffset.Split(',');
            if (aOffset.Length > 1)
                _Number = int.Parse(aOffset[0]);
            _Time = TimeSpan.Parse(aOffset[aOffset.Length - 1]);
        }

        /// <summary>
        /// The first run time after dtFrom, or at dtFrom itself when iFirstTime is 1; it is kept in
        /// _NextRunDateTime and returned.
        /// </summary>
        public DateTime STNextRunTime(DateTime dtFrom, int iFirstTime)
        {
            if (_JobAction != null)
            {
                // A refresh (compareDBjobToTimerjob) may have changed the job's schedule fields.
                _Number = (_Base == EventTimeBase.Weekly) ? _JobAction.DayOfWeek : (_Base == EventTimeBase.Monthly) ? _JobAction.DateOfMonth : _JobAction.EveryHowMany;
                _Time = _JobAction.ScheduleHour.TimeOfDay;
            }

            DateTime dtNext;
            TimeSpan tsEvery = (_Base == EventTimeBase.BySecond) ? TimeSpan.FromSeconds(_Number)
                : (_Base == EventTimeBase.ByMinute) ? TimeSpan.FromMinutes(_Number) : TimeSpan.FromHours(_Number);
            switch (_Base)
            {
                case EventTimeBase.BySecond:
                case EventTimeBase.ByMinute:
                case EventTimeBase.Hourly:
                    // Whole intervals since midnight; each day starts again at midnight.
                    dtNext = dtFrom.Date.AddTicks((dtFrom - dtFrom.Date).Ticks / tsEvery.Ticks * tsEvery.Ticks);
                    if (!IsDue(dtNext, dtFrom, iFirstTime))
                        dtNext = dtNext + tsEvery;
                    if (dtNext > dtFrom.Date.AddDays(1))
                        dtNext = dtFrom.Date.AddDays(1);
                    break;
                case EventTimeBase.Daily:
                    dtNext = dtFrom.Date + _Time;
                    if (!IsDue(dtNext, dtFrom, iFirstTime))
                        dtNext = dtNext.AddDays(1);
                    break;
                case EventTimeBase.Weekly:
                    dtNext = dtFrom.Date.AddDays((_Number + 1 - (int)dtFrom.DayOfWeek + 7) % 7) + _Time;
                    if (!IsDue(dtNext, dtFrom, iFirstTime))
                        dtNext = dtNext.AddDays(7);
                    break;
                case EventTimeBase.Monthly:
                    dtNext = DateInMonth(dtFrom.Year, dtFrom.Month);
                    if (!IsDue(dtNext, dtFrom, iFirstTime))
                    {
                        DateTime dtMonth = dtFrom.AddMonths(1);
                        dtNext = DateInMonth(dtMonth.Year, dtMonth.Month);
                    }
                    break;
                default:
                    dtNext = DateTime.MaxValue;
                    break;
            }
            _NextRunDateTime = dtNext;
            return dtNext;
        }

        private static bool IsDue(DateTime dtTime, DateTime dtFrom, int iFirstTime)
        {
            return dtTime > dtFrom || (iFirstTime == 1 && dtTime == dtFrom);
        }

        private DateTime DateInMonth(int iYear, int iMonth)
        {
            return new DateTime(iYear, iMonth, Math.Min(_Number, DateTime.DaysInMonth(iYear, iMonth))) + _Time;
        }
    }
}
