// Stand-in for Spring.NET's Spring.Scheduling.Quartz.JobDetailObject: a job detail whose data is set from a dictionary.
using System.Collections;

using Quartz;

namespace Spring.Scheduling.Quartz
{
    public class JobDetailObject : JobDetail
    {
        /// <summary>The job's data becomes a copy of the given entries; null leaves it empty.</summary>
        public IDictionary JobDataAsMap
        {
            set { JobDataMap = value == null ? new JobDataMap() : new JobDataMap(value); }
        }
    }
}
