// Stand-in for Quartz.NET 1.x Quartz.SchedulerException and Quartz.Util.DateTimeUtil.
using System;

namespace Quartz
{
    public class SchedulerException : Exception
    {
        public SchedulerException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}

namespace Quartz.Util
{
    public static class DateTimeUtil
    {
        /// <summary>Takes a time of unspecified kind as UTC and turns a local time into UTC.</summary>
        public static DateTime? AssumeUniversalTime(DateTime? time)
        {
            if (time == null)
                return null;
            if (time.Value.Kind == DateTimeKind.Local)
                return time.Value.ToUniversalTime();
            return DateTime.SpecifyKind(time.Value, DateTimeKind.Utc);
        }
    }
}
