// Stand-in for a Quartz.NET 1.x scheduler over a RAM job store: jobs, triggers and calendars in memory, fired by one timer thread.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Quartz.Impl
{
    /// <summary>
    /// Holds one trigger per job. A due trigger runs a new instance of its job on the thread pool
    /// and steps on; a job whose trigger will not fire again is removed. Executions of a stateful
    /// job never overlap: its trigger waits while the job runs.
    /// </summary>
    public class InMemoryScheduler : IScheduler
    {
        /// <summary>
        /// The threshold is fixed at one minute here, while a Quartz.NET RAM job store takes its
        /// misfire threshold from configuration.
        /// </summary>
        private static readonly TimeSpan MisfireThreshold = TimeSpan.FromMinutes(1);
        private readonly object sync = new object();
        private readonly List<JobDetail> jobs = new List<JobDetail>();
        private readonly List<Trigger> triggers = new List<Trigger>();
        private readonly OrderedDictionary calendars = new OrderedDictionary();
        private readonly List<JobDetail> running = new List<JobDetail>();
        private bool started;
        private bool shutdown;

        public bool IsStarted
        {
            get { return started; }
        }

        public bool IsShutdown
        {
            get { return shutdown; }
        }

        public string[] CalendarNames
        {
            get { lock (sync) return calendars.Keys.Cast<string>().ToArray(); }
        }

        public string[] JobGroupNames
        {
            get { lock (sync) return jobs.Select(j => j.Group).Distinct().ToArray(); }
        }

        public void Start()
        {
            lock (sync)
            {
                if (shutdown)
                    throw new SchedulerException("The scheduler cannot be restarted after Shutdown.", 100);
                if (started)
                    return;
                started = true;
                new Thread(Run) { IsBackground = true, Name = "InMemoryScheduler" }.Start();
            }
        }

        public void Shutdown(bool waitForJobsToComplete)
        {
            lock (sync)
            {
                shutdown = true;
                Monitor.PulseAll(sync);
                while (waitForJobsToComplete && running.Count > 0)
                    Monitor.Wait(sync);
            }
        }

        public void AddCalendar(string calName, ICalendar calendar, bool replace, bool updateTriggers)
        {
            lock (sync)
            {
                if (!replace && calendars.Contains(calName))
                    throw new SchedulerException("Calendar '" + calName + "' already exists.", 100);
                calendars[calName] = calendar;
                if (updateTriggers)
                    foreach (Trigger trigger in triggers.Where(t => t.CalendarName == calName))
                        trigger.UpdateWithNewCalendar(calendar, MisfireThreshold);
                Monitor.PulseAll(sync);
            }
        }

        public ICalendar GetCalendar(string calName)
        {
            lock (sync)
                return (ICalendar)calendars[calName];
        }

        public DateTime ScheduleJob(JobDetail jobDetail, Trigger trigger)
        {
            lock (sync)
            {
                if (FindJob(jobDetail.Name, jobDetail.Group) != null)
                    throw new SchedulerException("Job '" + jobDetail.Group + "." + jobDetail.Name + "' already exists.", 100);
                trigger.JobName = jobDetail.Name;
                trigger.JobGroup = jobDetail.Group;
                trigger.Validate();
                if (trigger.CalendarName != null && !calendars.Contains(trigger.CalendarName))
                    throw new SchedulerException("Calendar '" + trigger.CalendarName + "' not found.", 100);
                DateTime? first = trigger.ComputeFirstFireTimeUtc(CalendarOf(trigger));
                if (first == null)
                    throw new SchedulerException("Based on its schedule, the trigger will never fire.", 100);
                jobs.Add(jobDetail);
                triggers.Add(trigger);
                Monitor.PulseAll(sync);
                return first.Value;
            }
        }

        public string[] GetJobNames(string groupName)
        {
            lock (sync)
                return jobs.Where(j => j.Group == groupName).Select(j => j.Name).ToArray();
        }

        public JobDetail GetJobDetail(string jobName, string jobGroup)
        {
            lock (sync)
                return FindJob(jobName, jobGroup);
        }

        public Trigger GetTrigger(string triggerName, string triggerGroup)
        {
            lock (sync)
                return triggers.Find(t => t.Name == triggerName && t.Group == triggerGroup);
        }

        public bool DeleteJob(string jobName, string jobGroup)
        {
            lock (sync)
            {
                triggers.RemoveAll(t => t.JobName == jobName && t.JobGroup == jobGroup);
                return jobs.RemoveAll(j => j.Name == jobName && j.Group == jobGroup) > 0;
            }
        }

        private JobDetail FindJob(string jobName, string jobGroup)
        {
            return jobs.Find(j => j.Name == jobName && j.Group == jobGroup);
        }

        private ICalendar CalendarOf(Trigger trigger)
        {
            return trigger.CalendarName == null ? null : (ICalendar)calendars[trigger.CalendarName];
        }

        private bool Waits(Trigger trigger)
        {
            JobDetail job = FindJob(trigger.JobName, trigger.JobGroup);
            return running.Contains(job) && typeof(IStatefulJob).IsAssignableFrom(job.JobType);
        }

        private void Run()
        {
            lock (sync)
            {
                while (!shutdown)
                {
                    DateTime now = DateTime.UtcNow;
                    foreach (Trigger trigger in triggers.Where(t => t.GetNextFireTimeUtc() <= now && !Waits(t)).ToList())
                    {
                        ICalendar cal = CalendarOf(trigger);
                        if (now - trigger.GetNextFireTimeUtc().Value > MisfireThreshold)
                            trigger.UpdateAfterMisfire(cal);
                        else
                        {
                            Fire(FindJob(trigger.JobName, trigger.JobGroup));
                            trigger.Triggered(cal);
                        }
                        if (trigger.GetNextFireTimeUtc() == null)
                            DeleteJob(trigger.JobName, trigger.JobGroup);
                    }
                    DateTime? soonest = triggers.Where(t => !Waits(t)).Min(t => t.GetNextFireTimeUtc());
                    double wait = soonest == null ? 1000 : (soonest.Value - DateTime.UtcNow).TotalMilliseconds;
                    if (wait > 0)
                        Monitor.Wait(sync, (int)Math.Min(wait, 1000) + 1);
                }
            }
        }

        private void Fire(JobDetail job)
        {
            // The context is built from the job detail alone. Quartz.NET's context also carries
            // the firing trigger, its calendar and the fire times.
            JobExecutionContext context = new JobExecutionContext(job);
            running.Add(job);
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    ((IJob)Activator.CreateInstance(job.JobType)).Execute(context);
                }
                catch (Exception ex)
                {
                    // Failures are only traced here. Quartz.NET also reports them to job listeners
                    // and applies a JobExecutionException's refire or unschedule flags.
                    Trace.TraceError("Job {0}.{1} failed: {2}", job.Group, job.Name, ex);
                }
                finally
                {
                    lock (sync)
                    {
                        running.Remove(job);
                        Monitor.PulseAll(sync);
                    }
                }
            });
        }
    }
}
