// Stand-in for Quartz.NET 1.x Quartz.SimpleTrigger: fires at the start time, then RepeatCount more times every RepeatInterval.
using System;

namespace Quartz
{
    [Serializable]
    public class SimpleTrigger : Trigger
    {
        public const int RepeatIndefinitely = -1;

        public int RepeatCount { get; set; }

        public TimeSpan RepeatInterval { get; set; }

        public override void Validate()
        {
            base.Validate();
            if (RepeatCount != 0 && RepeatInterval.TotalMilliseconds < 1)
                throw new SchedulerException("Repeat Interval cannot be zero.", 100);
        }

        /// <summary>
        /// misfireThreshold is ignored in this stub; Quartz.NET also steps past included fire times
        /// that already lie that far or more in the past.
        /// </summary>
        public override void UpdateWithNewCalendar(ICalendar cal, TimeSpan misfireThreshold)
        {
            if (previousFireTime == null)
                ComputeFirstFireTimeUtc(cal);
            else
                nextFireTime = IncludedFireTimeAfter(previousFireTime, cal);
        }

        public override DateTime? ComputeFirstFireTimeUtc(ICalendar cal)
        {
            nextFireTime = StartTimeUtc;
            if (cal != null && !cal.IsTimeIncluded(StartTimeUtc))
                nextFireTime = IncludedFireTimeAfter(StartTimeUtc, cal);
            return nextFireTime;
        }

        public override DateTime? FinalFireTimeUtc
        {
            get
            {
                DateTime? last = RepeatCount == RepeatIndefinitely ? EndTimeUtc : StartTimeUtc.AddTicks(RepeatInterval.Ticks * RepeatCount);
                if (last != null && EndTimeUtc != null && last >= EndTimeUtc)
                    last = GetFireTimeAfter(EndTimeUtc.Value.AddTicks(-RepeatInterval.Ticks - 1));
                return last;
            }
        }

        public override bool HasMillisecondPrecision
        {
            get { return true; }
        }

        public override DateTime? GetFireTimeAfter(DateTime? afterTimeUtc)
        {
            DateTime after = afterTimeUtc ?? DateTime.UtcNow;
            DateTime time = StartTimeUtc;
            if (after >= StartTimeUtc)
            {
                if (RepeatInterval.Ticks == 0)
                    return null;
                long fires = (after - StartTimeUtc).Ticks / RepeatInterval.Ticks + 1;
                if (RepeatCount != RepeatIndefinitely && fires > RepeatCount)
                    return null;
                time = StartTimeUtc.AddTicks(fires * RepeatInterval.Ticks);
            }
            if (EndTimeUtc != null && time >= EndTimeUtc.Value)
                return null;
            return time;
        }
    }
}
