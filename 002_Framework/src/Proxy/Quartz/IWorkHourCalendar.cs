/*
 * Calendar contract that finds the next included UTC time from an optional start and a day count,
 * configured by three settings.
 */
using System;
namespace Framework.Proxy.Quartz
{
    public interface IWorkHourCalendar
    {
        DateTime GetNextIncludedTimeUtc(DateTime? timeUtc, double days);

        /// <summary>
        /// Set-only, so callers cannot read the expression back through this interface.
        /// </summary>
        string WorkingHoursUtcExp { set; }

        string IncludedDatesOfMonthService { get; set; }

        double MinuteAddStep { get; set; }
    }
}
