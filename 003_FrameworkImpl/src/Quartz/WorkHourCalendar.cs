using System;

using Framework.Proxy.Quartz;
using Quartz.Impl.Calendar;

namespace Framework.Impl.Quartz
{
    /// <summary>
    /// 工作日历: includes the UTC working hours of WorkingHoursUtcExp, e.g. "01:00-04:00,05:30-09:30"
    /// (a range may run past midnight, e.g. "22:00-02:00"), where the base calendar, if any, also
    /// includes the time. Until the hours are set, the whole day is working time.
    /// </summary>
    [Serializable]
    public class WorkHourCalendar : BaseCalendar, IWorkHourCalendar
    {
        private int[] starts = { 0 };
        private int[] ends = { 1440 };
        private double minuteAddStep = 1;

        /// <summary>Comma-separated "HH:mm-HH:mm" ranges of UTC working time.</summary>
        public string WorkingHoursUtcExp
        {
            set
            {
                string[] ranges = value.Split(',');
                starts = new int[ranges.Length];
                ends = new int[ranges.Length];
                for (int i = 0; i < ranges.Length; i++)
                {
                    string[] range = ranges[i].Split('-');
                    starts[i] = Minutes(range[0]);
                    ends[i] = Minutes(range[1]);
                }
            }
        }

        public string IncludedDatesOfMonthService { get; set; }

        /// <summary>Minutes GetNextIncludedTimeUtc(DateTime?, double) steps by.</summary>
        public double MinuteAddStep
        {
            get { return minuteAddStep; }
            set { minuteAddStep = value; }
        }

        /// <summary>Working minutes in one day.</summary>
        private int DayMinutes
        {
            get
            {
                int total = 0;
                for (int i = 0; i < starts.Length; i++)
                    total += starts[i] <= ends[i] ? ends[i] - starts[i] : 1440 - starts[i] + ends[i];
                return total;
            }
        }

        public override bool IsTimeIncluded(DateTime timeUtc)
        {
            return InWorkingHours(timeUtc) && base.IsTimeIncluded(timeUtc);
        }

        /// <summary>The earliest included time at or after the given one.</summary>
        public override DateTime GetNextIncludedTimeUtc(DateTime timeUtc)
        {
            while (!IsTimeIncluded(timeUtc))
                timeUtc = InWorkingHours(timeUtc) ? base.GetNextIncludedTimeUtc(timeUtc) : NextRangeStart(timeUtc);
            return timeUtc;
        }

        /// <summary>
        /// Walks from timeUtc (now when null) in steps of MinuteAddStep, counting only included time,
        /// until days times one day's working minutes are counted, and lands on included time.
        /// E.g. with "09:00-17:00", 1 day from Monday 10:00 is Tuesday 10:00.
        /// </summary>
        public DateTime GetNextIncludedTimeUtc(DateTime? timeUtc, double days)
        {
            DateTime time = GetNextIncludedTimeUtc(timeUtc ?? DateTime.UtcNow);
            for (double left = days * DayMinutes; left > 0; left -= MinuteAddStep)
                time = GetNextIncludedTimeUtc(time.AddMinutes(MinuteAddStep));
            return time;
        }

        private bool InWorkingHours(DateTime timeUtc)
        {
            double minute = timeUtc.TimeOfDay.TotalMinutes;
            for (int i = 0; i < starts.Length; i++)
            {
                if (starts[i] <= ends[i] ? minute >= starts[i] && minute < ends[i] : minute >= starts[i] || minute < ends[i])
                    return true;
            }
            return false;
        }

        /// <summary>The start of the first working range after the given time.</summary>
        private DateTime NextRangeStart(DateTime timeUtc)
        {
            double minute = timeUtc.TimeOfDay.TotalMinutes;
            int next = int.MaxValue;
            foreach (int start in starts)
            {
                int candidate = start > minute ? start : start + 1440;
                if (candidate < next)
                    next = candidate;
            }
            return timeUtc.Date.AddMinutes(next);
        }

        private static int Minutes(string hhmm)
        {
            string[] parts = hhmm.Trim().Split(':');
            return int.Parse(parts[0]) * 60 + int.Parse(parts[1]);
        }
    }
}
