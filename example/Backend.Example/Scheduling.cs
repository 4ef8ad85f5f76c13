/*
 * Example that registers a Scheduling instance as "reminder" and schedules a job repeating every
 * 200 ms. It then waits until the first Remind call signals or five seconds pass, prints the
 * scheduled jobs, and stops all schedules.
 */
using System;
using System.Collections;
using System.Threading;
using Framework.Impl.Quartz;
using Framework.Impl.Service;
using Spring.Context.Support;

namespace Backend.Example
{
    /// <summary>Schedules a job that calls "reminder.Remind" with the text in its Arguments.</summary>
    public class Scheduling
    {
        /// <summary>
        /// Set by Remind and waited on in Run, so Run moves on as soon as the job has fired at
        /// least once.
        /// </summary>
        private readonly ManualResetEvent fired = new ManualResetEvent(false);

        public void Remind(string text)
        {
            Console.WriteLine("Job fired: " + text);
            fired.Set();
        }

        public static void Run(StaticApplicationContext context, CommonService service)
        {
            Scheduling reminder = new Scheduling();
            context.RegisterObject("reminder", reminder);
            service.AddJobSchedule(new JobSchedule { JobName = "remind", JobGroup = "example", EvalExpression = "reminder.Remind",
                Arguments = new Hashtable { { "text", "check the stock" } }, RepeatInterval = TimeSpan.FromMilliseconds(200), RepeatCount = -1 });
            reminder.fired.WaitOne(5000);
            foreach (JobSchedule job in service.GetSchedulingJobs())
                Console.WriteLine("Scheduled: {0} -> {1}, next {2:T}", job.JobName, job.ServiceName, job.EndTime);
            service.StopAllSchedule(true);
        }
    }
}
