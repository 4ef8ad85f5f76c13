/*
 * Drives CommonService against an in-memory Quartz scheduler. Each test builds its own scheduler
 * and stops it at the end. A JobSchedule's EvalExpression names a registered object and method,
 * and its Arguments are matched to that method's parameters by name. Target records calls under a
 * lock so the test thread can poll them, and it tracks how many Slow calls run at once. The
 * work-hour tests check how day intervals become working time on a WorkHourCalendar, where one day
 * means the length of its working hours, and how such triggers advance, end and are listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Framework.Impl.Quartz;
using Framework.Impl.Service;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Calendar;
using Xunit;

namespace Tests
{
    /// <summary>I6: scheduling through CommonService on the in-memory scheduler.</summary>
    public class SchedulingTests
    {
        public class Target
        {
            public readonly List<string> Calls = new List<string>();
            public int Active;
            public int MaxActive;

            public int Count
            {
                get { lock (Calls) return Calls.Count; }
            }

            public void Record(string text, int count)
            {
                lock (Calls) Calls.Add(text + count);
            }

            public void Slow(string text)
            {
                // Active counts the Slow calls in progress, and MaxActive keeps the highest value
                // seen, so a value of 1 means no two runs overlapped.
                MaxActive = Math.Max(MaxActive, Interlocked.Increment(ref Active));
                Thread.Sleep(40);
                Interlocked.Decrement(ref Active);
                lock (Calls) Calls.Add(text);
            }
        }

        /// <summary>A base calendar that leaves out Saturdays and Sundays.</summary>
        private class Weekdays : BaseCalendar
        {
            public override bool IsTimeIncluded(DateTime timeUtc)
            {
                return timeUtc.DayOfWeek != DayOfWeek.Saturday && timeUtc.DayOfWeek != DayOfWeek.Sunday;
            }

            /// <summary>
            /// Outside a weekday the time jumps to the next midnight until a weekday is reached:
            /// Saturday 10:00 goes to Sunday 00:00 and then to Monday 00:00. A weekday time comes
            /// back unchanged.
            /// </summary>
            public override DateTime GetNextIncludedTimeUtc(DateTime timeUtc)
            {
                while (!IsTimeIncluded(timeUtc))
                    timeUtc = timeUtc.Date.AddDays(1);
                return timeUtc;
            }
        }

        /// <summary>
        /// Monday 16:00 UTC, one hour before the end of a 09:00-17:00 working day.
        /// </summary>
        private static readonly DateTime Monday16 = new DateTime(2030, 1, 7, 16, 0, 0, DateTimeKind.Utc);

        private static Target Register(string name)
        {
            Target target = new Target();
            TestSupport.Context.RegisterObject(name, target);
            return target;
        }

        private static CommonService Service(string calendarName, ICalendar calendar)
        {
            InMemoryScheduler scheduler = new InMemoryScheduler();
            if (calendar != null)
                scheduler.AddCalendar(calendarName, calendar, false, false);
            return new CommonService { Scheduler = scheduler };
        }

        [Fact]
        public void SimpleJobCallsItsServiceMethodWithItsArgumentsThenGoes()
        {
            Target target = Register("schedSimple");
            CommonService service = Service(null, null);
            service.AddJobSchedule(new JobSchedule { JobName = "simple", JobGroup = "g", EvalExpression = "schedSimple.Record",
                Arguments = new Hashtable { { "text", "hi" }, { "count", 2 } }, RepeatInterval = TimeSpan.FromMilliseconds(30), RepeatCount = 1 });

            // RepeatCount 1 means the first fire plus one repeat, giving two "hi2" records, and
            // after that the job is gone from the listing.
            Assert.True(TestSupport.WaitFor(() => target.Count == 2 && service.GetSchedulingJobs().Count == 0, 10));
            Assert.Equal(new[] { "hi2", "hi2" }, target.Calls);
            service.StopAllSchedule(false);
        }

        [Fact]
        public void CronJobFiresByItsExpressionUntilDeleted()
        {
            Target target = Register("schedCron");
            CommonService service = Service(null, null);
            // The Quartz cron "0/1 * * * * ?" fires every second, so its fire times fall on whole
            // seconds.
            service.AddJobSchedule(new JobSchedule { JobName = "cron", JobGroup = "g", EvalExpression = "schedCron.Record",
                Arguments = new Hashtable { { "text", "c" }, { "count", 1 } }, CronExpression = "0/1 * * * * ?" });

            JobSchedule listed = (JobSchedule)service.GetSchedulingJobsByGroup("g")[0];
            Assert.Equal("schedCron.Record", listed.ServiceName);
            Assert.Equal("0/1 * * * * ?", listed.CronExpression);
            // As the work-hour test shows, the listed EndTime holds a computed fire time, and a
            // cron time carries no milliseconds.
            Assert.Equal(0, listed.EndTime.Value.Millisecond);
            Assert.True(TestSupport.WaitFor(() => target.Count > 0, 10));
            Assert.True(service.DeleteJob("cron", "g"));
            Assert.Empty(service.GetSchedulingJobs());
            service.StopAllSchedule(false);
        }

        [Fact]
        public void WorkHourJobStepsByItsDayIntervalsInWorkingTimeAndGroupsAreListedAndDeleted()
        {
            // With working hours 09:00-17:00 a working day is 8 h, so 0.5 is 4 h and 1.5 is 12 h.
            CommonService service = Service("wh", new WorkHourCalendar { WorkingHoursUtcExp = "09:00-17:00" });
            foreach (string name in new[] { "a", "b" })
                service.AddJobSchedule(new JobSchedule { JobName = name, JobGroup = "wg", EvalExpression = "none.Run", CalendarName = "wh",
                    StartTime = Monday16, RepeatIntervalDayExp = "0.5,1.5", RepeatCount = -1, RepeatInterval = TimeSpan.FromMinutes(1) });
            // Job c sits in another group with no calendar, so deleting group wg must leave it in
            // place.
            service.AddJobSchedule(new JobSchedule { JobName = "c", JobGroup = "other", EvalExpression = "none.Run", StartTime = Monday16 });

            // half a working day (4 h) from Monday 16:00 is Tuesday 12:00, then 1.5 days (12 h) on is Wednesday 16:00
            JobSchedule listed = (JobSchedule)service.GetSchedulingJobsByGroup("wg")[0];
            Assert.Equal(new DateTime(2030, 1, 8, 12, 0, 0), listed.EndTime.Value.ToUniversalTime());
            Trigger trigger = service.Scheduler.GetTrigger("a", "wg");
            // Triggered advances one step: from Tuesday 12:00 the 1.5-day step is 5 h on Tuesday
            // and 7 h on Wednesday, ending at Wednesday 16:00.
            trigger.Triggered(service.Scheduler.GetCalendar("wh"));
            Assert.Equal(new DateTime(2030, 1, 9, 16, 0, 0), trigger.GetNextFireTimeUtc());
            // from the time asked for: 7 h on Monday the 14th from 10:00, then 5 h on Tuesday
            Assert.Equal(new DateTime(2030, 1, 15, 14, 0, 0), trigger.GetFireTimeAfter(new DateTime(2030, 1, 14, 10, 0, 0, DateTimeKind.Utc)));
            Trigger ending = service.Scheduler.GetTrigger("b", "wg");
            // The next step would land on Wednesday 16:00, past this end of Wednesday 12:00, so no
            // next fire time remains.
            ending.EndTimeUtc = new DateTime(2030, 1, 9, 12, 0, 0, DateTimeKind.Utc);
            ending.Triggered(service.Scheduler.GetCalendar("wh"));
            Assert.Null(ending.GetNextFireTimeUtc());

            // Three jobs exist: a and b in wg and c in other. Deleting the group leaves only c.
            Assert.Equal(3, service.GetSchedulingJobs().Count);
            service.DeleteJobGroup("wg");
            Assert.Empty(service.GetSchedulingJobsByGroup("wg"));
            Assert.Single(service.GetSchedulingJobs());
            service.StopAllSchedule(false);
        }

        [Fact]
        public void DayIntervalWithoutStartTimeOrWorkCalendar()
        {
            CommonService service = Service(null, null);
            service.AddJobSchedule(new JobSchedule { JobName = "later", JobGroup = "g", EvalExpression = "none.Run", RepeatIntervalDayExp = "1" });
            // With no start time and no work calendar, a 1-day interval puts the first fire a
            // plain 24 h ahead. The window allows for time passing during the call.
            Assert.InRange(service.Scheduler.GetTrigger("later", "g").StartTimeUtc, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(24));
            service.StopAllSchedule(false);
            // A WorkHourTrigger given only a start time fires once, so nothing follows a later
            // time.
            Assert.Null(new WorkHourTrigger("once", "g", Monday16).GetFireTimeAfter(Monday16.AddHours(1)));
        }

        [Fact]
        public void WorkHourJobOnTheDefaultCalendarFires()
        {
            Target target = Register("schedWork");
            // Per the test name, the job gives no CalendarName and runs on the calendar named
            // "default". Working hours cover the whole day, so 0.000001 day is about 86 ms.
            CommonService service = Service("default", new WorkHourCalendar { WorkingHoursUtcExp = "00:00-24:00", MinuteAddStep = 0.0001 });
            service.AddJobSchedule(new JobSchedule { JobName = "w", JobGroup = "g", EvalExpression = "schedWork.Record",
                Arguments = new Hashtable { { "text", "w" }, { "count", 0 } }, RepeatIntervalDayExp = "0.000001", RepeatCount = 1,
                RepeatInterval = TimeSpan.FromMilliseconds(1) });

            Assert.True(TestSupport.WaitFor(() => target.Count == 2 && service.GetSchedulingJobs().Count == 0, 10));
            service.StopAllSchedule(false);
        }

        [Fact]
        public void StatefulJobNeverOverlapsAndStopAllScheduleStopsFiring()
        {
            Target target = Register("schedSlow");
            CommonService service = Service(null, null);
            // Each Slow call sleeps 40 ms while the interval is only 5 ms, so only Stateful can
            // keep the runs from overlapping.
            service.AddJobSchedule(new JobSchedule { JobName = "slow", JobGroup = "g", EvalExpression = "schedSlow.Slow", Stateful = true,
                Arguments = new Hashtable { { "text", "s" } }, RepeatInterval = TimeSpan.FromMilliseconds(5), RepeatCount = -1 });

            Assert.True(TestSupport.WaitFor(() => target.Count >= 3, 10));
            // After StopAllSchedule the count must hold still over 100 ms, and the scheduler must
            // report that it is shut down.
            service.StopAllSchedule(true);
            int count = target.Count;
            Thread.Sleep(100);
            Assert.Equal(count, target.Count);
            Assert.Equal(1, target.MaxActive);
            Assert.True(service.Scheduler.IsShutdown);
        }

        [Fact]
        public void GetCalendarDateTimeAddsWorkingTimeOnAWorkHourCalendarAndPlainDaysOtherwise()
        {
            // Working hours of 09:00-12:00 and 13:00-17:00 give 7 h a day, and the Weekdays base
            // skips the weekend.
            CommonService service = Service("wh", new WorkHourCalendar { WorkingHoursUtcExp = "09:00-12:00,13:00-17:00", CalendarBase = new Weekdays() });
            service.Scheduler.AddCalendar("plain", new BaseCalendar(), false, false);
            DateTime friday16 = new DateTime(2030, 1, 11, 16, 0, 0, DateTimeKind.Utc);

            // 7 working hours a day: half a day from Friday 16:00 is 1 h on Friday and 2.5 h on Monday
            Assert.Equal(new DateTime(2030, 1, 14, 11, 30, 0), service.GetCalendarDateTime("wh", friday16, 0.5));
            // A quarter day is 1.75 h: 1 h up to 12:00, then the lunch gap is skipped, then 0.75 h
            // from 13:00 gives 13:45.
            Assert.Equal(new DateTime(2030, 1, 14, 13, 45, 0), service.GetCalendarDateTime("wh", new DateTime(2030, 1, 14, 11, 0, 0), 0.25));
            // A calendar that is not a WorkHourCalendar, or no calendar name at all, adds plain
            // days.
            Assert.Equal(friday16.AddDays(0.5), service.GetCalendarDateTime("plain", friday16, 0.5));
            Assert.Equal(friday16.AddDays(2), service.GetCalendarDateTime(null, friday16, 2));
            service.StopAllSchedule(false);
        }
    }
}
