// Stand-in for Quartz.NET 1.x jobs: IJob, IStatefulJob, JobDetail, JobDataMap and JobExecutionContext.
using System;
using System.Collections;

namespace Quartz
{
    public interface IJob
    {
        void Execute(JobExecutionContext context);
    }

    /// <summary>A job whose executions never overlap.</summary>
    public interface IStatefulJob : IJob
    {
    }

    public class JobDataMap : Hashtable
    {
        public JobDataMap()
        {
        }

        public JobDataMap(IDictionary map)
            : base(map)
        {
        }
    }

    public class JobDetail
    {
        private JobDataMap jobDataMap = new JobDataMap();

        public string Name { get; set; }

        public string Group { get; set; }

        public string Description { get; set; }

        /// <summary>An IJob class with a default constructor; one instance is made per execution.</summary>
        public Type JobType { get; set; }

        public JobDataMap JobDataMap
        {
            get { return jobDataMap; }
            set { jobDataMap = value; }
        }

        public bool RequestsRecovery { get; set; }
    }

    public class JobExecutionContext
    {
        public JobExecutionContext(JobDetail jobDetail)
        {
            JobDetail = jobDetail;
        }

        public JobDetail JobDetail { get; private set; }
    }
}
