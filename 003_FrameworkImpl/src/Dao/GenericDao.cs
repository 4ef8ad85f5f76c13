/*
 * Generic persistence over NHibernate and ADO.NET, driven by a QueryInfo or an entity. The HQL
 * methods run inside HibernateTemplate callbacks. They either build HQL from the QueryInfo or take
 * its named query, enable its session filters, bind parameters through ClassicDao.SetParameters,
 * and for paged lists call GetTotalCount first. Save, update, delete, flush and evict forward to
 * the same template, and SaveOrUpdate picks one of them from the entity's State flags. The ADO
 * methods use the AdoTemplate, choose text or stored-procedure command type from NamedQuery, and
 * run a count query before paging when TotalCount is still 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Framework.Domain;
using Framework.IDao;

using NHibernate;
using NHibernate.Criterion;
using Common.Logging;
using Spring.Data.Common;
using Spring.Data.Core;
using Spring.Data.Generic;
using Spring.Data.NHibernate.Generic;

namespace Framework.Impl.Dao
{
	/// <summary>
	/// AbstractDao的实现类，提供泛型数据持久化处理的实现。
	/// </summary>
	public class GenericDao : IGenericDao
	{
		/// <summary>
		/// Set by injection; the HQL and persistence methods use it without a null check, unlike
		/// adoTemplate.
		/// </summary>
		private HibernateTemplate hibernateTemplate;
		/// <summary>
		/// Read through the AdoTemplate property, which throws if this was never injected.
		/// </summary>
		private Spring.Data.Generic.AdoTemplate adoTemplate;

		#region Property
		/// <summary>
		/// 设置HibernateTemplate对象.由Spring注入.
		/// </summary>
		public HibernateTemplate HibernateTemplate
		{
			set { hibernateTemplate = value; }
			get { return hibernateTemplate; }
		}

		#endregion

		#region HQL

        /// <summary>
        /// 根据实体名字和主键返回对象.
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public T FindById<T>(object id)
        {
            // Load may return an uninitialized proxy without reading the database; a missing row
            // then shows up as NHibernate's ObjectNotFoundException when the proxy is first used.
            return this.HibernateTemplate.Load<T>(id);
        }

        /// <summary>
        /// 取得对象的所有实例.
        /// </summary>
        /// <returns></returns>
        public IList<T> FindAll<T>()
        {
            return this.HibernateTemplate.LoadAll<T>();
        }

        /// <summary>
        /// 根据查询-过滤组件返回对象实例,该方法返回第一个查询对应的对象.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public T FindOne<T>(QueryInfo info)
        {
            // The callback runs on the template's session, so the filters enabled below apply to
            // this query.
            return this.HibernateTemplate.Execute<T>(delegate(ISession session)
            {
                IQuery query = null;
                // Without a named query, the generated HQL is stored back into info.QueryObject so
                // GetTotalCount can reuse it. Each Filters entry maps a parameter name (Key) to a
                // filter name (Value), and the value comes from info.Parameters under that key,
                // which must be present.
                if (info.NamedQuery == null)
                {
                    info.QueryObject = info.ToHQLString();
                    foreach (var fl in info.Filters)
                        session.EnableFilter(fl.Value).
                            SetParameter(fl.Key, info.Parameters[fl.Key]);

                    // Ordering is appended only here and not stored in QueryObject, so a count
                    // built from QueryObject carries no ORDER BY.
                    query = session.CreateQuery(info.QueryObject + info.ToOrderBy());
                }
                else
                    query = session.GetNamedQuery(info.NamedQuery);

                // Parameters are bound once the query exists, on both the generated and the named
                // path; UniqueResult throws NHibernate's NonUniqueResultException when more than
                // one row matches.
                ClassicDao.SetParameters(query, info, this.HibernateTemplate);
                //return single result
                return query.UniqueResult<T>();
            });
        }

		/// <summary>
		/// 根据过滤条件组件查询列表.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public IList<T> FindList<T>(QueryInfo info)
		{
			return this.HibernateTemplate.ExecuteFind<T>(delegate(ISession session)
			{
				IQuery query = null;
				if (info.NamedQuery == null)
				{
					info.QueryObject = info.ToHQLString();
					foreach (var fl in info.Filters)
						session.EnableFilter(fl.Value).
							SetParameter(fl.Key, info.Parameters[fl.Key]);

                    query = session.CreateQuery(info.QueryObject + info.ToOrderBy());
				}
				else
					query = session.GetNamedQuery(info.NamedQuery);

				ClassicDao.SetParameters(query, info, this.HibernateTemplate);

                //page counting
                if (info.NamedQuery == null && info.TotalCount > 0)
                {
                    // Paging applies only to generated queries with a positive TotalCount. A value
                    // of exactly 1 counts as not yet counted, so the count query runs and replaces
                    // it; any larger value is kept as an earlier total.
                    if(info.TotalCount ==1)//还是默认值
                        info.TotalCount = GetTotalCount(info);

                    // SetFirstResult is zero-based: StartRecord 20 with PageSize 10 returns the
                    // 21st to 30th rows.
                    query.SetFirstResult(info.StartRecord);
                    query.SetMaxResults(info.PageSize);
                }

				//return list result
				return query.List<T>();
			});
		}

		/// <summary>
		/// 根据过滤条件组件得到总数.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public int GetTotalCount(QueryInfo info)
		{
			long count = this.HibernateTemplate.Execute<long>(delegate(ISession session)
			{
                // Keeps everything from the first lowercase "from" onward and puts the count in
                // front. For example, "select o from Order o where o.Total > :t" with CountField
                // "o" becomes "SELECT COUNT(o) from Order o where o.Total > :t". QueryObject must
                // already be set and contain a lowercase "from", or Substring throws.
                string countStr = string.Format("SELECT COUNT({0}) {1}",
                    info.CountField, info.QueryObject.Substring(info.QueryObject.IndexOf("from")));

				// The same filters are enabled so the count matches the filtered list.
				foreach (var fl in info.Filters)
					session.EnableFilter(fl.Value).
						SetParameter(fl.Key, info.Parameters[fl.Key]);

				IQuery query = session.CreateQuery(countStr);
				ClassicDao.SetParameters(query, info, this.HibernateTemplate);
				// Clearing the transformer keeps any transformer left on the query from reshaping
				// the scalar count.
				query.SetResultTransformer(null);
				return query.UniqueResult<long>();
			});
			// HQL COUNT comes back as a long; Convert.ToInt32 throws OverflowException above
			// int.MaxValue.
			return Convert.ToInt32(count);
		}

        #endregion

        #region HibernateTemplate有关的方法
		//persistent methods

        public object SaveOrUpdate(object obj)
        {
            // Only Entity subclasses can be routed, because the choice depends on their State
            // flags.
            Entity entity = obj as Entity;
            if (entity == null)
                throw new ArgumentException("Obj should be inherit from class [Entity]!");

            // Flags are tested in the order New, Deleted, Dirty, so a new entity is saved even if
            // it is also flagged Deleted. With no flag set nothing is written, and the same object
            // is returned.
            if (entity.State.New)
                Save(obj);
            else if (entity.State.Deleted)
                Delete(obj);
            else if (entity.State.Dirty)
                Update(obj);
            return obj;
        }

		/// <summary>
		/// 刷新缓存.
		/// </summary>
		public void Flush()
		{
		    HibernateTemplate.Flush();
		}

		/// <summary>
		/// 清除缓存中的对象.
		/// </summary>
		/// <param name="obj"></param>
		public void Evict(object obj)
		{
		    HibernateTemplate.Evict(obj);
		}
		/// <summary>
		/// 持久化对象,创建一条新的记录.
		/// </summary>
		/// <param name="obj"></param>
		public void Save(object obj)
		{
			HibernateTemplate.Save(obj);
		}

		/// <summary>
		/// 更新指定的对象.
		/// </summary>
		/// <param name="obj"></param>
		public void Update(object obj)
		{
			HibernateTemplate.Update(obj);
		}

		/// <summary>
		/// 删除对象.
		/// </summary>
		/// <param name="obj"></param>
		public void Delete(object obj)
		{
		    HibernateTemplate.Delete(obj);
		}

		#endregion

		#region Ado有关的方法

		/// <summary>
		/// 执行查询,返回一个简单值,例如Count,Max,Min．
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public object ExecuteScalar(QueryInfo info)
		{
			// Parameters are prepared from info before the command runs.
			IDbParameters Parameters = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);
			// A non-null NamedQuery switches the command type to StoredProcedure, but the command
			// text is still QueryObject.
			object result = AdoTemplate.ExecuteScalar(info.NamedQuery == null ?
				CommandType.Text : CommandType.StoredProcedure, info.QueryObject, Parameters);
			// Read after execution, so any values the command writes back are present.
			AdoAccessorHelper.FetchOutputParameters(Parameters, info);

			return result;
		}

		/// <summary>
		/// 根据QueryInfo执行返回Bean列表.
		/// </summary>
		/// <param name="info">数据集合</param>
		public IList<T> ExecuteRowMapper<T>(QueryInfo info)
		{
			IDbParameters Parameters = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);
            // A new mapper is made for each call; its Start and Limit are set only in the "?"
            // prefix case below.
            GenericRowMapper<T> mapper = new GenericRowMapper<T>();
            string orderBy = info.ToOrderBy();

			//上古的BUG
            //According to Microsoft's documentation,
            //OracleParameter must be declared in the same order as the PL/SQL statement's placeholders 
            //regardless of what the SQL says.
            //This is clearly a bug in the .NET OracleClient code that Microsoft has since been unable to fix
            //in a back compatible way.

			bool hasPaged = false;
			// A TotalCount of exactly 1 turns on paging and asks for a fresh count. Any other
			// value runs the query unpaged and skips fetching output parameters.
			if (info.TotalCount == 1) //good luck
			{
				hasPaged = true;
				if (info.NamedQuery == null)
				{
					// count
					int first = info.QueryObject.IndexOf("from", StringComparison.InvariantCultureIgnoreCase);
                    // Unlike the HQL count, the search for "from" here ignores case; "SELECT a
                    // FROM T" with CountField "*" becomes "SELECT COUNT(*) FROM T".
                    string countStr = string.Format("SELECT COUNT({0}) {1}",
                        info.CountField, info.QueryObject.Substring(first));
                    
					// The count runs with the same prepared parameters as the main query, and
					// before BuildPagingSQL receives info.
					info.TotalCount = Convert.ToInt32(adoTemplate.ExecuteScalar(CommandType.Text, countStr, Parameters));

					// add SQL syntax for pagenation
					orderBy = AdoAccessorHelper.BuildPagingSQL(AdoTemplate, info);

					// When the provider's parameter-name prefix is "?", StartRecord and PageSize
					// are also handed to the row mapper.
					if (AdoTemplate.DbProvider.DbMetadata.ParameterNamePrefix == "?")
					{
                        //OK， 顺序不对,交换一下
						mapper.Start = info.StartRecord;
						mapper.Limit = info.PageSize;
					}
				}
			}
			//if has paging, order should changed
            IList<T> list = AdoTemplate.QueryWithRowMapper<T>(info.NamedQuery == null ?
                    CommandType.Text : CommandType.StoredProcedure, info.QueryObject + orderBy, mapper, Parameters);
            // Output parameters are fetched only on the paged path.
            if (hasPaged)
                AdoAccessorHelper.FetchOutputParameters(Parameters, info);

            return list;
		}

		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public int ExecuteNonQuery(QueryInfo info)
		{
			IDbParameters Parameters = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);
            int affectCount = AdoTemplate.ExecuteNonQuery(info.NamedQuery == null ?
				CommandType.Text : CommandType.StoredProcedure, info.QueryObject, Parameters);
			AdoAccessorHelper.FetchOutputParameters(Parameters, info);
			return affectCount;
		}

		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public DataSet ExecuteDataSet(QueryInfo info)
		{
			IDbParameters Parameters = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);
			DataSet ds = new DataSet();
            string orderBy = info.ToOrderBy();
			bool hasPaged = false;
            int first;
			// Same paging and count rule as ExecuteRowMapper, without the row-mapper case.
			if (info.TotalCount == 1) //good luck
			{
				hasPaged = true;
				if (info.NamedQuery == null)
				{
					// count
                    first = info.QueryObject.IndexOf(
                        "from", StringComparison.InvariantCultureIgnoreCase);
                    string countStr = string.Format("SELECT COUNT({0}) {1}",
                        info.CountField, info.QueryObject.Substring(first));

					info.TotalCount = Convert.ToInt32(
                          AdoTemplate.ExecuteScalar(CommandType.Text, countStr, Parameters));
					// add SQL syntax for pagenation
					orderBy = AdoAccessorHelper.BuildPagingSQL(AdoTemplate, info);
				}
			}
            // The command text is QueryObject followed by either ToOrderBy() or, after counting,
            // the BuildPagingSQL result.
            first = AdoTemplate.ClassicAdoTemplate.DataSetFillWithParameters(ds, info.NamedQuery == null ?
                CommandType.Text : CommandType.StoredProcedure, info.QueryObject + orderBy, Parameters);
            if (hasPaged)
                AdoAccessorHelper.FetchOutputParameters(Parameters, info);

			return ds;
        }
        #endregion

        /// <summary>
		/// 取AdoTemplate对象.
		/// </summary>
		/// <value></value>
		public Spring.Data.Generic.AdoTemplate AdoTemplate
		{
			set{ adoTemplate = value;}
			get
			{
				// Throws on first use if the template was never injected, so the ADO methods fail
				// before preparing any command.
				if (adoTemplate == null)
					throw new Exception(
						"'GenericDAO'未被注入AdoTemplate属性,请检查Spring配置.");

				return adoTemplate;
			}
		}

    }


}
