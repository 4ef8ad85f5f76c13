/*
 * Service layer that logs each call at debug level and forwards data work to an IClassicDao. It
 * adds NHibernate proxy initialization, applies InitProps and UnInitProps, and translates some
 * NHibernate exceptions. It also wraps a Quartz scheduler: jobs are registered with a trigger
 * chosen from the cron expression or calendar type, listed back as JobSchedule objects, and
 * deleted by name or group. Every scheduler use goes through the Scheduler property, which starts
 * the scheduler on first access. SaveOrUpdateRecursively walks dotted property paths, collects
 * entities children first, and saves them in reverse so parents are written before children.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Globalization;

using Framework.Domain;
using Framework.IDao;
using Framework.IService;
using Framework.Proxy.Quartz;
using Framework.Impl.Quartz;

using Quartz;
using Common.Logging;
using Spring.Caching;
using Spring.Data.Core;
using Spring.Scheduling.Quartz;

namespace Framework.Impl.Service
{
	/// <summary>
	/// 通用逻辑处理业务类.
	/// </summary>
	public class CommonService : ICommonService
	{
		/// <summary>
		/// Prefix of the generated method names that Log searches the call stack for.
		/// </summary>
		private readonly string TAG = "_dynamic_";
		
		/// <summary>
		/// Static, so all instances share it; Log writes through it.
		/// </summary>
		private static readonly ILog LOG = LogManager.GetLogger(typeof(CommonService));

		private IClassicDao dao;
		private ICache cache;
		private AdoTemplate adoTemplate;
		private IScheduler scheduler;

		#region Property

		public IClassicDao Dao
		{
			set { dao = value; }
			get { return dao; }
		}

		public ICache Cache
		{
			set { this.cache = value; }
			get { return this.cache; }
		}

		public AdoTemplate Ado
		{
			set { adoTemplate = value; }
			get { return adoTemplate; }
		}
		#endregion
		
		

		#region 缓存相关
		/// <summary>
		/// Each of these requires Cache to have been injected.
		/// </summary>
		public void AddCache(object key, object value) { Cache.Insert(key, value); }

		public void RemoveCache(object key) { Cache.Remove(key); }

		public object GetCache(object key) { return Cache.Get(key); }

		#endregion

		#region ICommonService 成员

		/// <summary>
		/// CommonService析构函数.
		/// </summary>
		~CommonService()
		{
			// Runs on the finalizer thread when the instance is collected. It shuts the scheduler
			// down without waiting for running jobs and empties the cache. The fields are read
			// directly, so the Scheduler getter does not start a scheduler here.
			LOG.Debug("CommonService destructor is called.");

			if (this.scheduler != null)
				this.scheduler.Shutdown(false);
			if (this.cache != null)
				this.cache.Clear();
		}

		/// <summary>
		/// 工作计划器,于IService层调用.
		/// </summary>
		public IScheduler Scheduler
		{
			get
			{
				// Throws when the scheduler was never injected; otherwise it starts lazily, so any
				// code reading Scheduler, including GetCalendarDateTime with a calendar name,
				// brings it up.
				if (this.scheduler == null)
					throw new Exception("'Scheduler' property has not been injected.");

				if (!this.scheduler.IsStarted)
					this.scheduler.Start();
				return this.scheduler;
			}
			set
			{
				this.scheduler = value;
			}
		}


		/// <summary>
		/// 获取时间表上指定天数后的指定时间
		/// </summary>
		/// <param name="calendar">时间表名</param>
		/// <param name="dt">指定时间</param>
		/// <param name="daysAfter">指定天数</param>
		/// <returns>结果时间</returns>
		public DateTime GetCalendarDateTime(string calendar, DateTime dt, double daysAfter)
		{
			DateTime result = DateTime.MinValue;
			// A null or empty name, an unknown name, or a calendar that is not an
			// IWorkHourCalendar all fall back to plain days. For example, Monday 09:00 with
			// daysAfter 1.5 gives Tuesday 21:00.
			if (!string.IsNullOrEmpty(calendar))
			{
				IWorkHourCalendar cal = this.Scheduler.GetCalendar(calendar) as IWorkHourCalendar;
				if (cal != null)
					result = cal.GetNextIncludedTimeUtc(dt, daysAfter);
				else
					result = dt.AddDays(daysAfter);
			}
			else
			{
				result = dt.AddDays(daysAfter);
			}
			return result;
		}

		/// <summary>
		/// 关闭工作计划器,该关闭不一定立即生效,等工作正常终止.
		/// </summary>
		/// <param name="waitForComplete"></param>
		public void StopAllSchedule(bool waitForComplete)
		{
			// Uses the field, not the property, so stopping never starts a scheduler or demands
			// one.
			if (this.scheduler != null && !this.scheduler.IsShutdown)
			{
				scheduler.Shutdown(waitForComplete);

				if (LOG.IsWarnEnabled)
					LOG.Warn("Scheduler.Shutdown() is called.");
			}
		}


		/// <summary>
		/// 服务 IService.AddSchedule接口的实现.
		/// </summary>
		/// <param name="sch"></param>
		public void AddJobSchedule(JobSchedule sch)
		{
			// The job's Description carries EvalExpression; GetSchedulingJobsByGroup reads it back
			// as ServiceName.
			JobDetailObject jobDetail = new JobDetailObject();
			jobDetail.Name = sch.JobName;
			jobDetail.Group = sch.JobGroup;
			jobDetail.JobDataAsMap = sch.Arguments;
            jobDetail.Description = sch.EvalExpression;
			// Stateful schedules run as StatefulJob, others as CommonJob.
			if (sch.Stateful)
                jobDetail.JobType = typeof(StatefulJob);
			else
                jobDetail.JobType = typeof(CommonJob);


            string calendarName = null;
            // An explicit CalendarName wins. Otherwise a calendar is used only when the
            // scheduler's first registered calendar is named "default".
            if(!string.IsNullOrEmpty(sch.CalendarName))
                calendarName=sch.CalendarName;
            else if(Scheduler.CalendarNames != null && Scheduler.CalendarNames.Length > 0 && Scheduler.CalendarNames[0]=="default")
                calendarName=Scheduler.CalendarNames[0];
			
            Trigger trigger;
            // Without a cron expression, the trigger is a WorkHourTrigger when the chosen calendar
            // is an IWorkHourCalendar, and a SimpleTriggerObject otherwise; both repeat by
            // RepeatInterval and RepeatCount.
            if (sch.CronExpression == null)
            {
                ICalendar scheduleCalendar=null;
                if(!string.IsNullOrEmpty(calendarName))
                    scheduleCalendar=Scheduler.GetCalendar(calendarName);

                if (scheduleCalendar != null && scheduleCalendar is IWorkHourCalendar )
                {
                    trigger = new WorkHourTrigger();

                    trigger.Name = sch.JobName;
                    trigger.Group = sch.JobGroup;
                    ((WorkHourTrigger)trigger).RepeatInterval = sch.RepeatInterval;
                    ((WorkHourTrigger)trigger).RepeatCount = sch.RepeatCount;
                    ((WorkHourTrigger)trigger).RepeatIntervalDayExp = sch.RepeatIntervalDayExp;
                }
                else
                {
                    // For simple triggers, the first comma-separated number in
                    // RepeatIntervalDayExp shifts the start by that many days and overwrites
                    // sch.StartTime. For example, "2,5" with no StartTime gives now plus two days.
                    // The number is parsed with the invariant culture and throws FormatException
                    // if it is not numeric.
                    if (!string.IsNullOrEmpty(sch.RepeatIntervalDayExp))
                    {
                        string[] tempRepeatIntervalDay = sch.RepeatIntervalDayExp.Split(',');
                        sch.StartTime = (sch.StartTime ?? DateTime.Now).AddDays(Double.Parse(tempRepeatIntervalDay[0], CultureInfo.InvariantCulture));
                    }
                    trigger = new SimpleTriggerObject();
                    trigger.Name = sch.JobName;
                    trigger.Group = sch.JobGroup;
                    ((SimpleTriggerObject)trigger).RepeatInterval = sch.RepeatInterval;
                    ((SimpleTriggerObject)trigger).RepeatCount = sch.RepeatCount;
                }
            }
            else
            {
                trigger = new CronTriggerObject();
                trigger.Name = sch.JobName;
                trigger.Group = sch.JobGroup;
                ((CronTriggerObject)trigger).CronExpressionString = sch.CronExpression;
            }
            // Holds the Remark, or the cron expression when Remark is empty; the listing reads it
            // back as CronExpression.
            trigger.Description = String.IsNullOrEmpty(sch.Remark) ? sch.CronExpression : sch.Remark;
            // The text "null" is treated like no calendar when attaching one to the trigger.
            if (calendarName != null && calendarName != "null")
                trigger.CalendarName = calendarName;

			// Start and end times are converted from DateTime to UTC for Quartz.
			if (sch.StartTime != null)
				trigger.StartTimeUtc = sch.StartTime.Value.ToUniversalTime();   //UTC
			if (sch.EndTime != null)
				trigger.EndTimeUtc = sch.EndTime.Value.ToUniversalTime();       //UTC

            // Quartz is asked to re-run the job on recovery. The trigger shares the job's name and
            // group, which the listing relies on to find it.
            jobDetail.RequestsRecovery = true;
            this.Scheduler.ScheduleJob(jobDetail, trigger);

			if (LOG.IsDebugEnabled)
				Log(string.Format("AddJobSchedule: Name={0},Group={1},Cron={2},Ramark={3}",
					jobDetail.Name, jobDetail.Group, sch.CronExpression, sch.Remark));
		}

		/// <summary>
		/// 删除一个组内所有的JOB计划.
		/// </summary>
		/// <param name="jobGroup"></param>
		public void DeleteJobGroup(string jobGroup)
		{
			// Jobs are deleted one at a time, and each DeleteJob result is ignored.
			string[] names = this.Scheduler.GetJobNames(jobGroup);
			foreach (string name in names)
				DeleteJob(name, jobGroup);
		}

		/// <summary>
		/// 删除一个JOB计划.
		/// </summary>
		/// <param name="jobName"></param>
		/// <param name="jobGroup"></param>
		/// <returns></returns>
		public bool DeleteJob(string jobName, string jobGroup)
		{
			return this.Scheduler.DeleteJob(jobName, jobGroup);
		}

		/// <summary>
		/// 取得一个组内所有的JOB计划.
		/// </summary>
		/// <param name="jobGroup"></param>
		/// <returns></returns>
		public IList GetSchedulingJobsByGroup(string jobGroup)
		{
			return GetSchedulingJobsByGroup(jobGroup, null);
		}

		/// <summary>
		/// Fills al when it is given, so GetSchedulingJobs can gather every group into one list.
		/// </summary>
		private IList GetSchedulingJobsByGroup(string jobGroup, IList al)
		{
			if (al == null)
				al = new ArrayList();
			string[] names = this.Scheduler.GetJobNames(jobGroup);
			foreach (string name in names)
			{
				JobDetail jd = this.Scheduler.GetJobDetail(name, jobGroup);
				if (jd != null)
				{
					JobSchedule job = new JobSchedule();
					job.JobName = jd.Name;
					job.JobGroup = jd.Group;
					job.ServiceName = jd.Description;

					// The trigger is looked up under the job's own name and group, matching how
					// AddJobSchedule names it.
					Trigger trigger = this.Scheduler.GetTrigger(name, jobGroup);
					if (trigger != null)
					{
						job.CronExpression = trigger.Description;

						// StartTime gets the previous fire time and EndTime the next, both in
						// local time; either stays unset when Quartz has none.
						DateTime? fireTime = trigger.GetPreviousFireTimeUtc();
						if (fireTime.HasValue)
							job.StartTime = fireTime.Value.ToLocalTime();

						fireTime = trigger.GetNextFireTimeUtc();
						if (fireTime.HasValue)
							job.EndTime = fireTime.Value.ToLocalTime();
					}

					al.Add(job);
				}
			}
			return al;
		}

		/// <summary>
		/// 取得所有的JOB计划.
		/// </summary>
		/// <returns></returns>
		public IList GetSchedulingJobs()
		{
			ArrayList al = new ArrayList();
			foreach (string groupName in this.Scheduler.JobGroupNames)
			{
				GetSchedulingJobsByGroup(groupName, al);
			}
			return al;
		}
		#endregion


		#region 数据Dao服务方法

		/// <summary>
		/// 根据查询条件获取一个实体对象.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public virtual object FindOne(QueryInfo info)
		{
			object result = null;
			if (LOG.IsDebugEnabled)
				Log("FindOne:" + info.ToString());

			try
			{
				// A NonUniqueResultException, raised when more than one row matches, is wrapped
				// with a message asking for a unique condition.
				result = this.Dao.FindOne(info);
			}
			catch (NHibernate.NonUniqueResultException ex)
			{
				throw new Exception(string.Format("查找单个对象时,返回了多个,请确定查询条件的唯一性."), ex);
			}

			// The proxy is initialized before InitProps and UnInitProps are applied; result may be
			// replaced through the ref argument.
			ServiceHelper.InitNHibernateProxy(ref result);
			if (info.InitProps != null)
				ServiceHelper.InitProperties(result, info.InitProps);
			if (info.UnInitProps != null)
				ServiceHelper.UnInitProperties(result, info.UnInitProps);

			return result;
		}

		/// <summary>
		/// 根据实体类型和主键,获取一个实体.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="id"></param>
		/// <param name="props"></param>
		/// <param name="exProps"></param>
		/// <returns></returns>
		public virtual object FindById(Type type, object id, string[] props, string[] exProps)
		{
			// Both type and id are required; a null type shows as empty in the message.
			if (id == null || type == null)
				throw new Exception(string.Format("无效的请求：Id[{0}],类型[{1}]均不能为空.",
					id, type != null ? type.Name : null));

			if (LOG.IsDebugEnabled)
				Log(string.Format("FindById: {0}-{1}", type.Name, id));

			object obj = null;
			try
			{
				obj = this.Dao.FindById(type, id);
				// Kept inside the try so an ObjectNotFoundException raised while initializing the
				// proxy is also turned into ArgumentOutOfRangeException.
				ServiceHelper.InitNHibernateProxy(ref obj);
			}
			catch (NHibernate.ObjectNotFoundException ex)
			{
				throw new ArgumentOutOfRangeException(string.Format("无法找到Id为[{0}]的[{1}]对象.",
					id, type.Name), ex);
			}

			if (props != null)
				ServiceHelper.InitProperties(obj, props);
			if (exProps != null)
				ServiceHelper.UnInitProperties(obj, exProps);

			return obj;
		}

		/// <summary>
		/// 根据一个实体类型,获取所有的该类型实体.
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		public IList FindAll(string typeName)
		{
			// Type.GetType with one argument returns null when the name cannot be resolved, and
			// that null is passed on to the DAO.
			Type type = System.Type.GetType(typeName);
			if (LOG.IsDebugEnabled)
				Log(string.Format("FindAll: {0}", typeName));

			return this.Dao.FindAll(type);
		}

		/// <summary>
		/// 根据实体类型和实体名称列表,获取部分实体列表.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public IList FindList(QueryInfo info)
		{
			if (LOG.IsDebugEnabled)
				Log("FindList:" + info.ToString());

			IList list = this.Dao.FindList(info);
			if (info.InitProps != null)
				ServiceHelper.InitProperties(list, info.InitProps);
			if (info.UnInitProps != null)
				ServiceHelper.UnInitProperties(list, info.UnInitProps);

			return list;
		}

		/// <summary>
		/// 根据查询信息得到总的行数.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public int GetTotalCount(QueryInfo info)
		{
			if (LOG.IsDebugEnabled)
				Log("GetTotalCount:" + info.ToString());

			return this.Dao.GetTotalCount(info);
		}

		/// <summary>
		/// 根据一个查询信息获取数据列和部分数据列表.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public QueryInfo FindByQueryInfo(QueryInfo info)
		{
			if (LOG.IsDebugEnabled)
				Log("FindByQueryInfo:" + info.ToString());

			// Runs the same list query as FindList, then empties Parameters, Where, Transformer,
			// InitProps and UnInitProps. The returned info is the same object that was passed in;
			// it carries the results in List but can no longer be re-run as it was.
			IList result = this.Dao.FindList(info);
			if (info.InitProps != null)
				ServiceHelper.InitProperties(result, info.InitProps);
			if (info.UnInitProps != null)
				ServiceHelper.UnInitProperties(result, info.UnInitProps);

			info.Parameters.Clear();
			info.Where.Clear();
			info.Transformer = null;
			info.InitProps = null;
			info.UnInitProps = null;

			info.List = result;
			return info;
		}

		#endregion

		#region 保存操作

		/// <summary>
		/// 保存给定的实体列表.
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public IList SaveOrUpdateAll(IList list)
		{
			if (LOG.IsDebugEnabled)
				Log("SaveOrUpdateAll:" + list.Count.ToString());

			// Saved in index order through the virtual SaveOrUpdate, so subclass overrides apply
			// to each item; the same list is returned.
			for (int i = 0; i < list.Count; ++i)
				this.SaveOrUpdate(list[i]);

			return list;
		}

		/// <summary>
		/// 保存或者更新一个实体.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public virtual object SaveOrUpdate(object obj)
		{
			if (LOG.IsDebugEnabled)
				Log("SaveOrUpdate:" + obj.ToString());

			return this.Dao.SaveOrUpdate(obj);
		}

		/// <summary>
		/// 根据 obj 及其子实体,进行级联批量保存.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="props"></param>
		/// <returns></returns>
		public object SaveOrUpdateRecursively(object obj, string[] props)
		{
			if (obj == null)
				throw new ArgumentNullException("entity", "save target can not be null");

			if (props == null)
				throw new ArgumentNullException("props", "properties can not be null");

			ArrayList list = new ArrayList();
			// Each path such as "Orders.Lines" is split into segments. The root is walked once per
			// path, so it may be listed and saved more than once.
			for (int i = 0; i < props.Length; i++)
				FindEntityRecursively(obj, null, list, props[i].Split('.'), 0);

			// Children are listed before their parent, so walking backwards saves parents first.
			// For example, a root with Items [a, b] gives the list [a, b, root], saved as root, b,
			// a.
			for (int i = list.Count - 1; i > -1; i--)
				this.SaveOrUpdate(list[i]);

			return obj;
		}

		/// <summary>
		/// 查找entity对应的实体列表
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="parent"></param>
		/// <param name="list"></param>
		/// <param name="props"></param>
		/// <param name="i"></param>
		private void FindEntityRecursively(object obj, object parent, ArrayList list, string[] props, int i)
		{
			// A collection is walked item by item, keeping the same parent and depth.
			if (obj is IList)//map or list
			{
				foreach (object item in ((IList)obj))
					FindEntityRecursively(item, parent, list, props, i);
			}
			else         //should be an entity
			{
				// Non-collection values must be Entity instances, because entity.GetType() needs a
				// non-null entity.
				Entity entity = obj as Entity;
				Type type = entity.GetType();
				// A deleted entity with an Id is reloaded from the DAO, and the loaded instance is
				// flagged Deleted and listed in its place; its properties are not walked.
				if (entity.State.Deleted)
				{
					object id = ReflectionUtil.GetPropertyValue(obj, "Id");
					if (id != null)
					{
						entity = this.Dao.FindById(type, id) as Entity;
						//delete this entitiy, when foreign key cascade delete setted
						entity.State.Deleted = true;
					}
				}
				else
				{
					PropertyInfo property;
					// Descends into the next path segment first, so deeper entities are listed
					// before this one.
					if (i < props.Length)
					{
						object propValue = ReflectionUtil.GetPropertyValue(obj, props[i]);
						if (propValue != null)
						{
							FindEntityRecursively(propValue, entity, list, props, i + 1);

							// A list-valued property is set to null on the entity once its items
							// are collected, so the items are saved one by one rather than through
							// the entity.
							if (propValue.GetType().GetInterface("IList") != null)
								ReflectionUtil.SetPropertyValue(entity, props[i], null);
						}
					}

					if (parent != null)
					{
						Entity p = parent as Entity;
						// props[i - 1] is the segment that led from the parent to this entity; it
						// exists because parent is non-null only from depth one on.
						property = ReflectionUtil.GetProperty(parent, props[i - 1]);

						// Applies only when the child's type name equals that property name, for
						// example a property Customer of type Customer.
						if (type.Name == property.Name)
						{
							if (entity.State.New || entity.State.Dirty)
							{
								// A new or dirty child with no Id is marked loaded and detached
								// from the parent property. With an Id, a new child flags the
								// parent Dirty. In either branch the parent can end up Dirty and
								// so gets saved.
								if (ReflectionUtil.GetPropertyValue(entity, "Id") == null)
								{
									//update foreign key by Hibernate one to many cascade save, do not touch session
									entity.State.MarkLoaded();
									//delete association info in parent
									property.SetValue(parent, null, null);
									if (!p.State.Dirty && entity.State.Dirty)
										p.State.Dirty = true;
								}
								else
								{
									if (!p.State.Dirty && entity.State.New)
										p.State.Dirty = true;
								}
							}
						}

						// If the child has a property named after the parent's type, it is pointed
						// back at the parent.
						property = ReflectionUtil.GetProperty(entity, parent.GetType().Name);
						if (property != null)
							//updates foreign key from one to one association
							property.SetValue(entity, parent, null);
					}
				}
				// Added after its descendants, which sets the save order in
				// SaveOrUpdateRecursively.
				list.Add(entity);
			}
		}

		/// <summary>
		/// 刷新缓存，与数据库进行同步.
		/// </summary>
		public void Flush()
		{
			this.Dao.Flush();
		}

		/// <summary>
		/// 清除一个缓存中的对象或者对象列表.
		/// </summary>
		/// <param name="obj"></param>
		public void Evict(object obj)
		{
			// A list is evicted item by item; anything else is evicted as a single object.
			IList list = obj as IList;
			if (list == null)
				this.Dao.Evict(obj);
			else
			{
				foreach (object item in list)
					this.Dao.Evict(item);
			}
		}
		#endregion

		#region ADO执行

		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info">数据集合</param>
		/// <returns>是否执行成功</returns>
		public virtual int ExecuteUpdate(QueryInfo info)
		{
			if (LOG.IsDebugEnabled)
				Log("ExecuteUpdate:" + info.ToString());

			return this.Dao.ExecuteUpdate(info);
		}

		/// <summary>
		/// 执行查询,返回一个简单值,例如Count,Max,Min．
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public object ExecuteScalar(QueryInfo info)
		{
			if (LOG.IsDebugEnabled)
				Log("ExecuteScalar:" + info.ToString());

			return this.Dao.ExecuteScalar(info);
		}

		/// <summary>
		/// 根据QueryInfo和映射类名执行返回Bean列表.
		/// </summary>
		/// <param name="info">数据集合</param>
		/// <param name="mapTypeName">Bean的类名</param>
		public QueryInfo ExecuteRowMapper(QueryInfo info, string mapTypeName)
		{
			if (LOG.IsDebugEnabled)
				Log(string.Format("ExecuteRowMapper: {0}\n\tMapType:{1}", info, mapTypeName));

			// Passing true makes Type.GetType throw when mapTypeName cannot be resolved.
			Type type = Type.GetType(mapTypeName, true);
			info.List = this.Dao.ExecuteRowMapper(info, type);
			// Same clean-up as FindByQueryInfo: only the rows and paging values are left on the
			// returned info.
			info.Parameters.Clear();
			info.Where.Clear();
			info.Transformer = null;
			info.InitProps = null;
			info.UnInitProps = null;

			return info;
		}

		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public int ExecuteNonQuery(QueryInfo info)
		{
			if (LOG.IsDebugEnabled)
				Log("ExecuteNonQuery:" + info.ToString());

			return Dao.ExecuteNonQuery(info);
		}

		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public DataSet ExecuteDataSet(QueryInfo info)
		{
			if (LOG.IsDebugEnabled)
				Log("ExecuteDataSet:" + info.ToString());

			return Dao.ExecuteDataSet(info);
		}

		#endregion

		/// <summary>
		/// Looks for the first caller between stack frames 11 and 19 whose name starts with TAG but
		/// does not contain "_dynamic_Framework". It prefixes the message with that name minus TAG
		/// and the frame depth; frames past the end of the stack give a null method and are
		/// skipped. For example, "_dynamic_OrderService.Save" at frame 13 gives a newline,
		/// "OrderService.Save 13", a newline and a tab. Callers check IsDebugEnabled first, so this
		/// stack walk runs only with debug on.
		/// </summary>
		private void Log(string info)
		{
			string prefix = string.Empty;
			for (int i = 11; i < 20; i++)
			{
				MethodBase method = new StackFrame(i, false).GetMethod();

				if (method != null
					&& method.Name.IndexOf(TAG) == 0
					&& method.Name.IndexOf("_dynamic_Framework") < 0)
				{
                    // Calls traced to a name containing "MessageOnLineService" after its first
                    // character are not logged at all.
                    if (method.Name.IndexOf("MessageOnLineService") > 0) return;

					prefix = string.Format("{0}{1} {2}{0}\t",
						Environment.NewLine, method.Name.Substring(TAG.Length), i);
					break;
				}
			}

			CommonService.LOG.Debug(prefix + info);
		}

	}
}
