// Stand-in for Quartz.NET 1.x Quartz.Trigger: a trigger's identity, time window and fire-time contract.
using System;

using Quartz.Util;

namespace Quartz
{
    [Serializable]
    public abstract class Trigger
    {
        private const int YearToGiveUpAt = 2050;
        private DateTime startTimeUtc = DateTime.UtcNow;
        private DateTime? endTimeUtc;
        private int misfireInstruction;
        /// <summary>Fire times kept by the default members; a trigger that overrides them all keeps its own.</summary>
        protected DateTime? nextFireTime;
        protected DateTime? previousFireTime;

        protected Trigger()
        {
        }

        protected Trigger(string name, string group)
        {
            Name = name;
            Group = group;
        }

        protected Trigger(string name, string group, string jobName, string jobGroup)
            : this(name, group)
        {
            JobName = jobName;
            JobGroup = jobGroup;
        }

        public string Name { get; set; }

        public string Group { get; set; }

        public string JobName { get; set; }

        public string JobGroup { get; set; }

        public string Description { get; set; }

        public string CalendarName { get; set; }

        public DateTime StartTimeUtc
        {
            get { return startTimeUtc; }
            // Sets the start without comparing it to EndTimeUtc; Quartz.NET's triggers throw when
            // the end time falls before the start.
            set { startTimeUtc = DateTimeUtil.AssumeUniversalTime(value).Value; }
        }

        public DateTime? EndTimeUtc
        {
            get { return endTimeUtc; }
            set { endTimeUtc = DateTimeUtil.AssumeUniversalTime(value); }
        }

        public int MisfireInstruction
        {
            get { return misfireInstruction; }
            set
            {
                if (!ValidateMisfireInstruction(value))
                    throw new ArgumentException("The misfire instruction is not valid for this trigger.");
                misfireInstruction = value;
            }
        }

        public virtual void Validate()
        {
            if (Name == null)
                throw new SchedulerException("Trigger's name cannot be null", 100);
            if (JobName == null)
                throw new SchedulerException("Trigger's related Job's name cannot be null", 100);
        }

        /// <summary>Steps to the next fire time the calendar includes.</summary>
        public virtual void Triggered(ICalendar cal)
        {
            previousFireTime = nextFireTime;
            nextFireTime = IncludedFireTimeAfter(nextFireTime, cal);
        }

        /// <summary>Skips the missed fire times and goes on from now.</summary>
        public virtual void UpdateAfterMisfire(ICalendar cal)
        {
            // MisfireInstruction is ignored here, so a one-shot SimpleTrigger whose start has
            // passed gets null and never fires, while Quartz.NET's smart policy fires it now.
            nextFireTime = IncludedFireTimeAfter(DateTime.UtcNow, cal);
        }

        public abstract void UpdateWithNewCalendar(ICalendar cal, TimeSpan misfireThreshold);

        /// <summary>Only the smart policy, 0.</summary>
        protected virtual bool ValidateMisfireInstruction(int misfireInstruction)
        {
            // SimpleTrigger inherits this, so only 0 passes; Quartz.NET's SimpleTrigger also
            // accepts its fire-now and reschedule instructions.
            return misfireInstruction == 0;
        }

        public virtual bool GetMayFireAgain()
        {
            return nextFireTime != null;
        }

        public abstract DateTime? ComputeFirstFireTimeUtc(ICalendar cal);

        public abstract DateTime? FinalFireTimeUtc { get; }

        public virtual DateTime? GetNextFireTimeUtc()
        {
            return nextFireTime;
        }

        public virtual DateTime? GetPreviousFireTimeUtc()
        {
            return previousFireTime;
        }

        public abstract bool HasMillisecondPrecision { get; }

        public abstract DateTime? GetFireTimeAfter(DateTime? afterTimeUtc);

        /// <summary>The first fire time after the given one that the calendar, if any, includes.</summary>
        internal DateTime? IncludedFireTimeAfter(DateTime? afterTimeUtc, ICalendar cal)
        {
            DateTime? time = GetFireTimeAfter(afterTimeUtc);
            while (time != null && cal != null && !cal.IsTimeIncluded(time.Value))
                time = time.Value.Year > YearToGiveUpAt ? null : GetFireTimeAfter(time);
            return time;
        }
    }
}
