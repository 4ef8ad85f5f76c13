using System;
using System.Collections;

namespace Framework.Impl.Quartz
{
    /// <summary>
    /// 一个工作计划: the job to run (ServiceName/EvalExpression "objectName.MethodName" with its
    /// Arguments) and when to run it, by CronExpression or by RepeatInterval/RepeatCount, or by
    /// RepeatIntervalDayExp on a work-hour calendar.
    /// </summary>
    public class JobSchedule
    {
        public string JobName { get; set; }

        public string JobGroup { get; set; }

        public string ServiceName { get; set; }

        public string EvalExpression { get; set; }

        /// <summary>Method parameter name to value.</summary>
        public IDictionary Arguments { get; set; }

        public bool Stateful { get; set; }

        public string CalendarName { get; set; }

        public string CronExpression { get; set; }

        public TimeSpan RepeatInterval { get; set; }

        public int RepeatCount { get; set; }

        public string RepeatIntervalDayExp { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string Remark { get; set; }
    }
}
