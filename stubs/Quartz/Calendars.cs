// Stand-in for Quartz.NET 1.x calendars: ICalendar and Quartz.Impl.Calendar.BaseCalendar.
using System;

namespace Quartz
{
    /// <summary>Says which times a trigger may fire at.</summary>
    public interface ICalendar
    {
        bool IsTimeIncluded(DateTime timeUtc);

        DateTime GetNextIncludedTimeUtc(DateTime timeUtc);
    }
}

namespace Quartz.Impl.Calendar
{
    /// <summary>Includes every time its base calendar, if any, includes.</summary>
    [Serializable]
    public class BaseCalendar : ICalendar
    {
        public ICalendar CalendarBase { get; set; }

        public virtual bool IsTimeIncluded(DateTime timeUtc)
        {
            return CalendarBase == null || CalendarBase.IsTimeIncluded(timeUtc);
        }

        /// <summary>The earliest included time at or after the given one.</summary>
        public virtual DateTime GetNextIncludedTimeUtc(DateTime timeUtc)
        {
            return CalendarBase == null ? timeUtc : CalendarBase.GetNextIncludedTimeUtc(timeUtc);
        }
    }
}
