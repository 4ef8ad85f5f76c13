// Stand-in for Quartz.NET 1.x Quartz.SimpleTrigger: fires at the start time, then RepeatCount more times every RepeatInterval.
using System;

namespace Quartz
{
    [Serializable]
    public class SimpleTrigger : Trigger
    {
        public const int RepeatIndefinitely = -1;
        private DateTime? nextFireTimeUtc;
        private DateTime? previousFireTimeUtc;

        public int RepeatCount { get; set; }

        public TimeSpan RepeatInterval { get; set; }

        public override void Validate()
        {
            base.Validate();
            if (RepeatCount != 0 && RepeatInterval.TotalMilliseconds < 1)
                throw new SchedulerException("Repeat Interval cannot be zero.", 100);
        }

        public override void Triggered(ICalendar cal)
        {
            previousFireTimeUtc = nextFireTimeUtc;
            nextFireTimeUtc = IncludedFireTimeAfter(nextFireTimeUtc, cal);
        }

        public override void UpdateAfterMisfire(ICalendar cal)
        {
            nextFireTimeUtc = IncludedFireTimeAfter(DateTime.UtcNow, cal);
        }

        public override void UpdateWithNewCalendar(ICalendar cal, TimeSpan misfireThreshold)
        {
            if (previousFireTimeUtc == null)
                ComputeFirstFireTimeUtc(cal);
            else
                nextFireTimeUtc = IncludedFireTimeAfter(previousFireTimeUtc, cal);
        }

        protected override bool ValidateMisfireInstruction(int misfireInstruction)
        {
            return misfireInstruction == 0;
        }

        public override bool GetMayFireAgain()
        {
            return nextFireTimeUtc != null;
        }

        public override DateTime? ComputeFirstFireTimeUtc(ICalendar cal)
        {
            nextFireTimeUtc = StartTimeUtc;
            if (cal != null && !cal.IsTimeIncluded(StartTimeUtc))
                nextFireTimeUtc = IncludedFireTimeAfter(StartTimeUtc, cal);
            return nextFireTimeUtc;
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

        public override DateTime? GetNextFireTimeUtc()
        {
            return nextFireTimeUtc;
        }

        public override DateTime? GetPreviousFireTimeUtc()
        {
            return previousFireTimeUtc;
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
