using System.Reflection;

using Framework.Proxy.Context;
using Quartz;

namespace Framework.Impl.Quartz
{
    /// <summary>
    /// 通用工作: the job's Description is "objectName.MethodName"; the object comes from the
    /// application context and each method parameter from the job's data map by its name.
    /// </summary>
    public class CommonJob : IJob
    {
        public void Execute(JobExecutionContext context)
        {
            JobDetail job = context.JobDetail;
            int dot = job.Description.LastIndexOf('.');
            object target = ApplicationContext.GetContext().GetObject(job.Description.Substring(0, dot));

            MethodInfo method = target.GetType().GetMethod(job.Description.Substring(dot + 1));
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                args[i] = job.JobDataMap[parameters[i].Name];

            method.Invoke(target, args);
        }
    }

    /// <summary>
    /// 有状态的通用工作: the same as CommonJob, but the scheduler never runs two of its executions at once.
    /// </summary>
    public class StatefulJob : CommonJob, IStatefulJob
    {
    }
}
