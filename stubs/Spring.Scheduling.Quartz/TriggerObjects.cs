// Stand-in for Spring.NET's Spring.Scheduling.Quartz.SimpleTriggerObject and CronTriggerObject.
using Quartz;

namespace Spring.Scheduling.Quartz
{
    public class SimpleTriggerObject : SimpleTrigger
    {
    }

    public class CronTriggerObject : CronTrigger
    {
    }
}
