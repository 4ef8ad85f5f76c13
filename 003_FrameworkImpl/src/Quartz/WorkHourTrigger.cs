using System;
using System.Globalization;

using Quartz;

using Quartz.Util;
using Quartz.Impl.Calendar;

namespace Framework.Impl.Quartz
{
    /// <summary>
    /// 按照 "工作时间" 来执行的 trigger
    /// </summary>
    [Serializable]
    public class WorkHourTrigger : Trigger
    {
        /// <summary>
        /// Misfire instruction values this trigger accepts. ValidateMisfireInstruction admits
        /// exactly these six. UpdateAfterMisfire maps SmartPolicy and FireNow onto the others
        /// before acting.
        /// </summary>
        private static class MisfireInstructionConstants
        {
            public const int SmartPolicy = 0;
            public const int FireNow = 1;
            public const int RescheduleNowWithExistingRepeatCount = 2;
            public const int RescheduleNowWithRemainingRepeatCount = 3;
            public const int RescheduleNextWithRemainingCount = 4;
            public const int RescheduleNextWithExistingCount = 5;
        }

        /// <summary>
        /// Used for deserialization. Leaves the trigger with no fire times, a repeat count of zero
        /// and not complete.
        /// </summary>
        public WorkHourTrigger()
        {
            // leave default values for deserialization
            nextFireTimeUtc = null;
            previousFireTimeUtc = null;
            repeatCount = 0;
            repeatInterval = TimeSpan.Zero;
            timesTriggered = 0;
            complete = false;
        }

        /// <summary>
        /// Comma-separated day intervals, e.g. "1,2,7". TriggerDayInterval parses it on first read
        /// and caches the result; setting this again does not rebuild that array.
        /// </summary>
        public string RepeatIntervalDayExp
        {
            get { return repeatIntervalDayExp; }
            set { repeatIntervalDayExp = value; }
        }

        /// <summary>
        /// Parsed day intervals, cached after the first read. A null or empty expression gives a
        /// single interval of 0.01 days, which is 14.4 minutes. Each entry goes through
        /// double.Parse with the invariant culture ("0.5" whatever the host's culture), so a
        /// malformed entry throws FormatException here.
        /// </summary>
        private double[] TriggerDayInterval
        {
            get
            {
                if (_triggerDayInterval == null)
                {
                    if (string.IsNullOrEmpty(RepeatIntervalDayExp))
                        _triggerDayInterval = new double[] { 0.01D };
                    else
                    {
                        string[] s = RepeatIntervalDayExp.Split(',');
                        _triggerDayInterval = new double[s.Length];

                        for (int i = s.Length - 1; i >= 0; i--)
                            _triggerDayInterval[i] = double.Parse(s[i], CultureInfo.InvariantCulture);
                    }
                }
                return _triggerDayInterval;
            }
        }

        /// <summary>
        /// Picks the entry at index TimesTriggered and stays on the last entry once the list runs
        /// out. With {1,2,7}: after 0 fires it is 1 day, after 1 fire 2 days, after 2 or more fires
        /// 7 days.
        /// </summary>
        private double CurrentTriggerDayInterval
        {
            get
            {
                int index = TriggerDayInterval.Length - 1;
                if (TimesTriggered < index)
                    index = TimesTriggered;

                return TriggerDayInterval[index];
            }
        }

        /// <summary>
        /// 24 hour a day
        /// </summary>
        /// <param name="name"></param>
        /// <param name="group"></param>
        public WorkHourTrigger(String name, String group)
            : this(name, group, DateTime.UtcNow, null, 0, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// 24 hour a day
        /// </summary>
        /// <param name="name"></param>
        /// <param name="group"></param>
        /// <param name="startTimeUtc"></param>
        public WorkHourTrigger(String name, String group, DateTime startTimeUtc)
            : this(name, group, startTimeUtc, null, 0, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// 24 hour a day
        /// </summary>
        /// <param name="name"></param>
        /// <param name="group"></param>  
        /// <param name="repeatCount"></param>
        /// <param name="repeatInterval"></param> 
        public WorkHourTrigger(String name, String group, int repeatCount, TimeSpan repeatInterval)
            : this(name, group, DateTime.UtcNow, null, repeatCount, repeatInterval)
        {
        }

        /// <summary>
        /// 24 hour a day
        /// </summary>
        /// <param name="name"></param>
        /// <param name="group"></param>
        /// <param name="startTimeUtc"></param>
        /// <param name="endTimeUtc"></param>
        /// <param name="repeatCount"></param>
        /// <param name="repeatInterval"></param>
        public WorkHourTrigger(String name, String group, DateTime startTimeUtc, DateTime? endTimeUtc, int repeatCount, TimeSpan repeatInterval)
            : base(name, group)
        {
            // Goes through the property setters, so a negative count or interval throws
            // ArgumentException.
            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;
            RepeatCount = repeatCount;
            RepeatInterval = repeatInterval;
        }

        /// <summary>
        /// 24 hour a day
        /// </summary>
        /// <param name="name"></param>
        /// <param name="group"></param>
        /// <param name="jobName"></param>
        /// <param name="jobGroup"></param>
        /// <param name="startTimeUtc"></param>
        /// <param name="endTimeUtc"></param>
        /// <param name="repeatCount"></param>
        /// <param name="repeatInterval"></param>
        public WorkHourTrigger(String name, String group, String jobName, String jobGroup, DateTime startTimeUtc, DateTime? endTimeUtc, int repeatCount, TimeSpan repeatInterval)
            : base(name, group, jobName, jobGroup)
        {
            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;
            RepeatCount = repeatCount;
            RepeatInterval = repeatInterval;
        }

        /// <summary>
        /// 工作日历
        /// </summary>
        public WorkHourCalendar WorkHourCalendar
        {
            get { return workHourCalendar; }
            set { workHourCalendar = value; }
        }

        /// <summary>
        /// Called when the scheduler has decided to 'fire'
        /// the trigger (execute the associated <see cref="IJob" />), in order to
        /// give the trigger a chance to update itself for its next
        /// triggering (if any).
        /// </summary>
        public override void Triggered(ICalendar cal)
        {
            // The counter is raised before the next time is computed, so GetFireTimeAfter and
            // CurrentTriggerDayInterval already see the new count and step by the next day
            // interval.
            timesTriggered++;
            previousFireTimeUtc = nextFireTimeUtc;
            nextFireTimeUtc = GetFireTimeAfter(nextFireTimeUtc);

            // With a WorkHourCalendar, GetFireTimeAfter already lands on included time, so the
            // generic calendar skip below runs only when there is none.
            if (WorkHourCalendar == null)
            {
                while (nextFireTimeUtc != null && cal != null && !cal.IsTimeIncluded(nextFireTimeUtc.Value))
                {
                    nextFireTimeUtc = GetFireTimeAfter(nextFireTimeUtc);
                    if (nextFireTimeUtc == null)
                        break;

                    //avoid infinite loop
                    if (nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt)
                    {
                        // Past this year the loop stops and the trigger gets no next fire time.
                        nextFireTimeUtc = null;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the next fire time of the <see cref="WorkHourTrigger" /> after a misfire,
        /// <i>according to the given calendar</i>.
        /// If the instruction is the smart policy, then the following scheme will be used: <br />
        /// <ul>
        /// <li>If the RepeatCount is 0, the trigger fires now.</li>
        /// <li>If the RepeatCount is <see cref="RepeatIndefinitely" />, the trigger is rescheduled
        /// to the next fire time with the remaining count.</li>
        /// <li>Otherwise the trigger is rescheduled now with the existing repeat count.</li>
        /// </ul>
        /// </summary>
        public override void UpdateAfterMisfire(ICalendar cal)
        {
            // SmartPolicy resolves by repeat count. A count of 0 fires now, RepeatIndefinitely
            // moves to the next slot with the remaining count, and any other count reschedules now
            // with the existing count.
            int instr = MisfireInstruction;

            if (instr == MisfireInstructionConstants.SmartPolicy)
            {
                if (RepeatCount == 0)
                {
                    instr = MisfireInstructionConstants.FireNow;
                }
                else if (RepeatCount == RepeatIndefinitely)
                {
                    instr = MisfireInstructionConstants.RescheduleNextWithRemainingCount;
                }
                else
                {
                    instr = MisfireInstructionConstants.RescheduleNowWithExistingRepeatCount;
                }
            }
            else if (instr == MisfireInstructionConstants.FireNow && RepeatCount != 0)
            {
                // A repeating trigger never takes the plain fire-now path, so its repeat count
                // stays accounted for.
                instr = MisfireInstructionConstants.RescheduleNowWithRemainingRepeatCount;
            }

            if (instr == MisfireInstructionConstants.FireNow)
            {
                SetNextFireTime(DateTime.UtcNow);
            }
            else if (instr == MisfireInstructionConstants.RescheduleNextWithExistingCount)
            {
                DateTime tempUtc = (DateTime.UtcNow);
                DateTime? newNextFireUtc = GetFireTimeAfter(tempUtc);
                if (WorkHourCalendar == null)
                {
                    while (newNextFireUtc != null && cal != null && !cal.IsTimeIncluded(newNextFireUtc.Value))
                    {
                        newNextFireUtc = GetFireTimeAfter(newNextFireUtc);
                        if (newNextFireUtc == null)
                            break;

                        //avoid infinite loop
                        if (newNextFireUtc.Value.Year > YearToGiveupSchedulingAt)
                        {
                            newNextFireUtc = null;
                        }
                    }
                }
                SetNextFireTime(newNextFireUtc);
            }
            else if (instr == MisfireInstructionConstants.RescheduleNextWithRemainingCount)
            {
                DateTime tempUtc = (DateTime.UtcNow);
                DateTime? newNextFireUtc = GetFireTimeAfter(tempUtc);
                if (WorkHourCalendar == null)
                {
                    while (newNextFireUtc != null && cal != null && !cal.IsTimeIncluded(newNextFireUtc.Value))
                    {
                        newNextFireUtc = GetFireTimeAfter(newNextFireUtc);
                        if (newNextFireUtc == null)
                            break;

                        //avoid infinite loop
                        if (newNextFireUtc.Value.Year > YearToGiveupSchedulingAt)
                        {
                            newNextFireUtc = null;
                        }
                    }
                }
                if (newNextFireUtc != null)
                {
                    // Counts the skipped fires so the remaining count shrinks. With a work-hour
                    // calendar this is elapsed days divided by the current day interval.
                    var missed = ComputeNumTimesFiredBetween(nextFireTimeUtc, newNextFireUtc);
                    TimesTriggered += missed;
                }

                SetNextFireTime(newNextFireUtc);
            }
            else if (instr == MisfireInstructionConstants.RescheduleNowWithExistingRepeatCount)
            {
                DateTime tempUtc = (DateTime.UtcNow);

                // Rebases the count so TimesTriggered can restart at zero from the new start. E.g.
                // RepeatCount 10 after 3 fires becomes 7.
                if (repeatCount != 0 && repeatCount != RepeatIndefinitely)
                {
                    RepeatCount = RepeatCount - TimesTriggered;
                    TimesTriggered = 0;
                }

                // Once the end time has passed, nothing is left to fire and the trigger gets no
                // next time.
                if (EndTimeUtc != null && EndTimeUtc.Value < tempUtc)
                {
                    SetNextFireTime(null);
                }
                else
                {
                    // Moving StartTimeUtc to now makes later fire times step from here rather than
                    // from the original start.
                    StartTimeUtc = tempUtc;
                    SetNextFireTime(tempUtc);
                }
            }
            else if (instr == MisfireInstructionConstants.RescheduleNowWithRemainingRepeatCount)
            {
                DateTime tempUtc = (DateTime.UtcNow);
                int timesMissed = ComputeNumTimesFiredBetween(nextFireTimeUtc, tempUtc);

                if (repeatCount != 0 && repeatCount != RepeatIndefinitely)
                {
                    // E.g. RepeatCount 10 with 3 fired and 4 missed leaves 3. A result at or below
                    // zero is held at zero.
                    int remainingCount = RepeatCount - (TimesTriggered + timesMissed);
                    if (remainingCount <= 0)
                    {
                        remainingCount = 0;
                    }

                    RepeatCount = remainingCount;
                    TimesTriggered = 0;
                }

                if (EndTimeUtc != null && EndTimeUtc.Value < tempUtc)
                {
                    SetNextFireTime(null);
                }
                else
                {
                    StartTimeUtc = tempUtc;
                    SetNextFireTime(tempUtc);
                }
            }
        }

        /// <param name="calendar"> The <see cref="ICalendar" /> to base the fire times on
        /// </param>
        public override void UpdateWithNewCalendar(ICalendar calendar, TimeSpan misfireThreshold)
        {
            // Recomputes from the previous fire time so the new calendar applies to the next fire.
            nextFireTimeUtc = GetFireTimeAfter(previousFireTimeUtc);
            if (WorkHourCalendar == null)
            {
                if (nextFireTimeUtc != null && calendar != null)
                {
                    DateTime now = DateTime.UtcNow;
                    while (nextFireTimeUtc != null && !calendar.IsTimeIncluded(nextFireTimeUtc.Value))
                    {
                        nextFireTimeUtc = GetFireTimeAfter(nextFireTimeUtc);

                        if (nextFireTimeUtc == null)
                            break;

                        //avoid infinite loop
                        if (nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt)
                        {
                            nextFireTimeUtc = null;
                        }

                        // A fire time that lags now by at least misfireThreshold is advanced one
                        // more step instead of being kept as a misfire.
                        if (nextFireTimeUtc != null && nextFireTimeUtc.Value < now)
                        {
                            TimeSpan diff = now - nextFireTimeUtc.Value;
                            if (diff >= misfireThreshold)
                            {
                                nextFireTimeUtc = GetFireTimeAfter(nextFireTimeUtc);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the misfire instruction.
        /// </summary>
        protected override bool ValidateMisfireInstruction(int misfireInstruction)
        {
            switch (misfireInstruction)
            {
                case MisfireInstructionConstants.RescheduleNowWithExistingRepeatCount:
                case MisfireInstructionConstants.RescheduleNowWithRemainingRepeatCount:
                case MisfireInstructionConstants.RescheduleNextWithRemainingCount:
                case MisfireInstructionConstants.RescheduleNextWithExistingCount:
                case MisfireInstructionConstants.FireNow:
                case MisfireInstructionConstants.SmartPolicy:
                    return true;
                default:
                    return false;
            }
        }

        ///<summary>
        /// Determine whether or not the <see cref="Trigger" /> will occur
        /// again.
        ///</summary>
        public override bool GetMayFireAgain()
        {
            // Depends on the other members keeping nextFireTimeUtc current.
            return GetNextFireTimeUtc() != null;
        }

        public override DateTime? ComputeFirstFireTimeUtc(ICalendar cal)
        {
            // With a WorkHourCalendar the first fire is not the start itself but the result of
            // GetFireTimeAfter from it.
            nextFireTimeUtc = StartTimeUtc;

            WorkHourCalendar wcal = cal as WorkHourCalendar;
            if (wcal != null)//是工作日历
            {
                // The calendar passed in is adopted only when none was set, so an explicitly
                // assigned one takes precedence.
                if (this.WorkHourCalendar == null)
                    this.WorkHourCalendar = wcal;

                nextFireTimeUtc = GetFireTimeAfter(nextFireTimeUtc);


                if (nextFireTimeUtc.HasValue && nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt)
                {
                    //avoid infinite loop
                    return null;
                }
            }
            else
            {
                while (nextFireTimeUtc != null && cal != null && !cal.IsTimeIncluded(nextFireTimeUtc.Value))
                {
                    nextFireTimeUtc = GetFireTimeAfter(nextFireTimeUtc);
                    if (nextFireTimeUtc == null)
                        break;
                    //avoid infinite loop
                    if (nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt)
                    {
                        return null;
                    }
                }
            }

            return nextFireTimeUtc;
        }

        /// <summary>
        /// Determines the number of times the trigger has already fired, relative to
        /// the given DateTime.
        /// </summary>
        public virtual int ComputeNumTimesFiredBetween(DateTime? startTimeUtc, DateTime? endTimeUtc)
        {
            // Both arguments are read through .Value, so null for either throws
            // InvalidOperationException.
            startTimeUtc = DateTimeUtil.AssumeUniversalTime(startTimeUtc);
            endTimeUtc = DateTimeUtil.AssumeUniversalTime(endTimeUtc);

            TimeSpan dateDifference = endTimeUtc.Value - startTimeUtc.Value;

            if (this.WorkHourCalendar != null)
            {
                // Calendar days, not working days, divided by the current interval only. E.g. 10
                // days at a 2-day interval gives 5.
                return (int)(dateDifference.TotalDays / CurrentTriggerDayInterval);
            }
            else
            {
                long totalMilliseconds = (long)dateDifference.TotalMilliseconds;
                // Truncates. E.g. 90 s at a 30 s interval gives 3, and 100 s also gives 3.
                return (int)(totalMilliseconds / repeatInterval.TotalMilliseconds);
            }
        }

        /// <summary></summary>
        /// <returns> the time at which the trigger's schedule has reached its end.
        /// </returns>
        public override DateTime? FinalFireTimeUtc
        {
            get
            {
                // With no repeats the start is the only fire.
                if (repeatCount == 0)
                {
                    return StartTimeUtc;
                }

                if (repeatCount == RepeatIndefinitely)
                {
                    if (EndTimeUtc == null)
                        return null;
                    return GetFireTimeBefore(EndTimeUtc);
                }

                if (WorkHourCalendar != null)
                {
                    // Start plus the current interval times the count; EndTimeUtc is not applied
                    // on this path. E.g. 5 repeats at 2 days gives start plus 10 days.
                    return StartTimeUtc.AddDays(CurrentTriggerDayInterval * RepeatCount);
                }

                // E.g. 5 repeats at 30 s gives start plus 150 s.
                DateTime lastTrigger = StartTimeUtc.AddMilliseconds(repeatCount * repeatInterval.TotalMilliseconds);

                if (EndTimeUtc != null && lastTrigger >= EndTimeUtc.Value)
                {
                    return GetFireTimeBefore(EndTimeUtc);
                }

                return lastTrigger;
            }
        }


        /// <summary>
        /// Sets the next time at which the trigger will fire.
        /// </summary>
        public void SetNextFireTime(DateTime? fireTimeUtc)
        {
            nextFireTimeUtc = DateTimeUtil.AssumeUniversalTime(fireTimeUtc);
        }

        public virtual void SetPreviousFireTime(DateTime? fireTimeUtc)
        {
            previousFireTimeUtc = DateTimeUtil.AssumeUniversalTime(fireTimeUtc);
        }

        /// <returns> the next time at which the <see cref="Trigger" /> will
        /// fire, or <see langword="null" /> if it will not fire again.
        /// </returns>
        public override DateTime? GetNextFireTimeUtc()
        {
            return nextFireTimeUtc;
        }

        /// <returns> the previous time at which the <see cref="Trigger" /> will
        /// fire.  If the trigger has not yet fired, <see langword="null" /> will be
        /// returned.
        /// </returns>
        public override DateTime? GetPreviousFireTimeUtc()
        {
            return previousFireTimeUtc;
        }

        public override bool HasMillisecondPrecision
        {
            get { return false; }
        }

        /// <summary>
        /// 获取下次触发时间
        /// </summary>
        /// <param name="afterTimeUtc"></param>
        /// <returns></returns>
        public override DateTime? GetFireTimeAfter(DateTime? afterTimeUtc)
        {
            afterTimeUtc = DateTimeUtil.AssumeUniversalTime(afterTimeUtc);

            if (complete)
            {
                return null;
            }

            // With RepeatCount N the trigger fires N+1 times, the first fire plus N repeats.
            if ((timesTriggered > repeatCount) && (repeatCount != RepeatIndefinitely))
            {
                return null;
            }

            // Null means search from now.
            if (!afterTimeUtc.HasValue)
            {
                afterTimeUtc = DateTime.UtcNow;
            }

            // With no repeats, steps to the next time the work calendar includes; without one the
            // start was the only fire.
            if (repeatCount == 0 && afterTimeUtc.Value.CompareTo(StartTimeUtc) >= 0)
            {
                if (WorkHourCalendar == null) return null;
                return ((BaseCalendar)WorkHourCalendar).GetNextIncludedTimeUtc(afterTimeUtc.Value);
            }

            DateTime startMillis = StartTimeUtc;
            DateTime afterMillis = afterTimeUtc.Value;
            // A missing end time counts as DateTime.MaxValue, so the comparisons below need no
            // null checks.
            DateTime? endMillis = (EndTimeUtc == null) ? DateTime.MaxValue : EndTimeUtc;

            if (endMillis <= afterMillis)
            {
                return null;
            }

            if (afterMillis < startMillis)
            {
                // Before the start, the start itself is returned without checking it against any
                // calendar.
                return startMillis;
            }

            TimeSpan diff = (afterMillis - startMillis);

            //以工作日历来计算
            if (WorkHourCalendar != null)
            {
                // Steps from afterTimeUtc by the current day interval; a time at or past the end
                // gives none.
                DateTime? next = this.WorkHourCalendar.GetNextIncludedTimeUtc(afterTimeUtc, CurrentTriggerDayInterval);
                return endMillis <= next ? null : next;
            }

            // Whole intervals elapsed plus one. E.g. 70 s after start at a 30 s interval gives 2 +
            // 1 = 3, so the fire is at start plus 90 s.
            long jobs = (long)((long)diff.TotalMilliseconds / repeatInterval.TotalMilliseconds + 1);
            if (jobs > repeatCount && repeatCount != RepeatIndefinitely)
            {
                return null;
            }

            DateTime time = startMillis.AddMilliseconds((jobs) * repeatInterval.TotalMilliseconds);

            if (endMillis <= time)
            {
                return null;
            }
            return time;
        }

        /// <summary>
        /// 获取当前时间之前的一个触发点
        /// </summary>
        public virtual DateTime? GetFireTimeBefore(DateTime? endUtc)
        {

            endUtc = DateTimeUtil.AssumeUniversalTime(endUtc);

            if (endUtc.Value < StartTimeUtc)
            {
                return null;
            }

            // Rounds down to the last whole step. E.g. an end 100 s after start at a 30 s interval
            // gives 3 fires, so start plus 90 s.
            int numFires = ComputeNumTimesFiredBetween(StartTimeUtc, endUtc);
            if (WorkHourCalendar != null)
            {
                return StartTimeUtc.AddDays(numFires * CurrentTriggerDayInterval);
            }
            return StartTimeUtc.AddMilliseconds(numFires * repeatInterval.TotalMilliseconds);
        }

        /// <summary>
        /// Get or Set the number of times the trigger should repeat.
        /// </summary>
        public int RepeatCount
        {
            get { return repeatCount; }
            set
            {
                // RepeatIndefinitely, which is -1, is the only negative value allowed.
                if (value < 0 && value != RepeatIndefinitely)
                {
                    throw new ArgumentException("Repeat count must be >= 0, use the " +
                        "constant RepeatIndefinitely for infinite.");
                }

                repeatCount = value;
            }
        }

        /// <summary>
        /// Get or Set the the time interval at which the <see cref="IJob" />
        /// should recur.
        /// </summary>
        public TimeSpan RepeatInterval
        {
            get { return repeatInterval; }
            set
            {
                if (value < TimeSpan.Zero)
                {
                    throw new ArgumentException("Repeat interval must be >= 0");
                }

                repeatInterval = value;
            }
        }

        public virtual int TimesTriggered
        {
            get { return timesTriggered; }
            set { timesTriggered = value; }
        }

        public override void Validate()
        {
            base.Validate();

            // Any repeating trigger needs an interval of at least 1 ms, even one driven by day
            // intervals, because the fixed-interval path divides by it.
            if (repeatCount != 0 && repeatInterval.TotalMilliseconds < 1)
            {
                throw new SchedulerException("Repeat Interval cannot be zero.", 100);
            }
        }

        public const int RepeatIndefinitely = -1;
        private const int YearToGiveupSchedulingAt = 2050;
        private bool complete;
        private DateTime? nextFireTimeUtc;
        private DateTime? previousFireTimeUtc;
        private int repeatCount;
        private TimeSpan repeatInterval;
        private int timesTriggered;

        private double[] _triggerDayInterval = null;
        private string repeatIntervalDayExp;
        private WorkHourCalendar workHourCalendar;
    }

}
