namespace TorlaBex.Library.Enums
{
    /// <summary>
    /// The base a ScheduledTime counts from; Default is the "Off" placeholder.
    /// </summary>
    public enum EventTimeBase
    {
        Default,
        BySecond,
        ByMinute,
        Hourly,
        Daily,
        Weekly,
        Monthly
    }
}
