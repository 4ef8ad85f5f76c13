// Stand-in for Quartz.NET 1.x Quartz.IScheduler: the scheduler calls the framework and its start make.
using System;

namespace Quartz
{
    public interface IScheduler
    {
        bool IsStarted { get; }

        bool IsShutdown { get; }

        string[] CalendarNames { get; }

        string[] JobGroupNames { get; }

        void Start();

        /// <summary>Stops firing; a stopped scheduler cannot start again.</summary>
        void Shutdown(bool waitForJobsToComplete);

        void AddCalendar(string calName, ICalendar calendar, bool replace, bool updateTriggers);

        ICalendar GetCalendar(string calName);

        /// <summary>Stores the job with its trigger and returns the first fire time (UTC).</summary>
        DateTime ScheduleJob(JobDetail jobDetail, Trigger trigger);

        string[] GetJobNames(string groupName);

        JobDetail GetJobDetail(string jobName, string jobGroup);

        Trigger GetTrigger(string triggerName, string triggerGroup);

        bool DeleteJob(string jobName, string jobGroup);
    }
}
