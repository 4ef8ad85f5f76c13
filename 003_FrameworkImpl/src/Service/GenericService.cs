/*
 * Typed service that forwards each call unchanged to the injected IGenericDao, with no logging,
 * checks or post-processing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Framework.Domain;
using Framework.IDao;
using Framework.IService;

namespace Framework.Impl.Service
{
	/// <summary>
	/// 通用逻辑处理业务类.
	/// </summary>
	public class GenericService : IGenericService
	{
		private IGenericDao dao;

		#region Property

		/// <summary>
		/// Must be injected before use, because every method uses it without a null check.
		/// </summary>
		public IGenericDao Dao
		{
			set { dao = value; }
			get { return dao; }
		}
		#endregion

        #region IGenericService 成员
        public T FindById<T>(object id)
        {
            return this.Dao.FindById<T>(id);
        }

        public IList<T> FindAll<T>()
        {
            return this.Dao.FindAll<T>();
        }

		public IList<T> FindList<T>(QueryInfo info)
		{
			return this.Dao.FindList<T>(info);
		}

        public QueryInfo FindByQueryInfo<T>(QueryInfo info)
        {
            // The typed list is cast to the non-generic IList for QueryInfo.List. Unlike
            // CommonService.FindByQueryInfo, the parameters and where clauses stay on info.
            info.List = (IList)this.Dao.FindList<T>(info);
            return info;
        }

        public object SaveOrUpdate(object obj)
        {
            return this.Dao.SaveOrUpdate(obj);
        }

        public void Flush()
        {
            this.Dao.Flush();
        }

        public void Evict(object obj)
        {
            this.Dao.Evict(obj);
        }
         
		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public object ExecuteScalar(QueryInfo info)
		{
			return this.Dao.ExecuteScalar(info);
		}

		/// <summary>
		/// 根据QueryInfo执行返回Bean列表.
		/// </summary>
		/// <param name="info">数据集合</param>
		public IList<T> ExecuteRowMapper<T>(QueryInfo info)
		{
			return this.Dao.ExecuteRowMapper<T>(info);
		}

		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public int ExecuteNonQuery(QueryInfo info)
		{
			return this.Dao.ExecuteNonQuery(info);
		}

		/// <summary>
		/// 根据QueryInfo执行.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public DataSet ExecuteDataSet(QueryInfo info)
		{
			return this.Dao.ExecuteDataSet(info);
		}
        #endregion
    }
}
