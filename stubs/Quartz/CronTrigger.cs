// Stand-in for Quartz.NET 1.x Quartz.CronTrigger: fire times from a cron expression, computed by Quartz 3.0.7's CronExpression.
extern alias Quartz3;

using System;

using Quartz.Util;

namespace Quartz
{
    [Serializable]
    public class CronTrigger : Trigger
    {
        private Quartz3::Quartz.CronExpression cronExpression;

        /// <summary>A cron expression read in the local time zone; a malformed one throws FormatException.</summary>
        public string CronExpressionString
        {
            get { return cronExpression == null ? null : cronExpression.CronExpressionString; }
            set { cronExpression = new Quartz3::Quartz.CronExpression(value); }
        }

        public override void Validate()
        {
            base.Validate();
            if (cronExpression == null)
                throw new SchedulerException("Trigger's cron expression cannot be null", 100);
        }

        public override void UpdateWithNewCalendar(ICalendar cal, TimeSpan misfireThreshold)
        {
            // The misfire threshold is ignored here: the next time is simply the first
            // calendar-included fire time after the last fire, or after the start, however far in
            // the past. Quartz.NET's CronTrigger also skips a time that has fallen behind by at
            // least the threshold.
            nextFireTime = IncludedFireTimeAfter(previousFireTime ?? StartTimeUtc.AddTicks(-1), cal);
        }

        public override DateTime? ComputeFirstFireTimeUtc(ICalendar cal)
        {
            nextFireTime = IncludedFireTimeAfter(StartTimeUtc.AddTicks(-1), cal);
            return nextFireTime;
        }

        public override DateTime? FinalFireTimeUtc
        {
            get
            {
                DateTime? last = null;
                if (EndTimeUtc != null)
                    for (DateTime? time = GetFireTimeAfter(StartTimeUtc.AddTicks(-1)); time != null; time = GetFireTimeAfter(time))
                        last = time;
                return last;
            }
        }

        public override bool HasMillisecondPrecision
        {
            get { return false; }
        }

        public override DateTime? GetFireTimeAfter(DateTime? afterTimeUtc)
        {
            DateTime after = DateTimeUtil.AssumeUniversalTime(afterTimeUtc) ?? DateTime.UtcNow;
            if (after < StartTimeUtc)
                after = StartTimeUtc.AddTicks(-1);
            DateTimeOffset? time = cronExpression.GetNextValidTimeAfter(new DateTimeOffset(after, TimeSpan.Zero));
            if (time == null || (EndTimeUtc != null && time.Value.UtcDateTime >= EndTimeUtc.Value))
                return null;
            return time.Value.UtcDateTime;
        }
    }
}
