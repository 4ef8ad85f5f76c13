/*
 * Generic counterpart of IClassicDao: the methods that take a Type there take a type parameter
 * here, so lists come back as IList<T> and single results as T. The write methods and the scalar,
 * row-count and DataSet queries keep the same non-generic signatures.
 */
using System.Data;
using System.Collections;
using System.Collections.Generic;
namespace Framework.IDao
{
    public interface IGenericDao
    {
        /// <summary>
        /// The type comes from T at each call, so one implementing object can serve lookups for
        /// different types.
        /// </summary>
        T FindById<T>(object id);

        IList<T> FindAll<T>();

        T FindOne<T>(QueryInfo info);

        IList<T> FindList<T>(QueryInfo info);

        /// <summary>
        /// Not generic, so anything it needs beyond the QueryInfo cannot come from a type argument.
        /// </summary>
        int GetTotalCount(QueryInfo info);

        object SaveOrUpdate(object obj);

        void Flush();

        void Evict(object obj);

        void Save(object obj);

        void Update(object obj);

        void Delete(object obj);

        /// <summary>
        /// 查询返回单行单列
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        object ExecuteScalar(QueryInfo info);

        /// <summary>
        /// 查询返回多行实体Mapping
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        IList<T> ExecuteRowMapper<T>(QueryInfo info);

        int ExecuteNonQuery(QueryInfo info);

        DataSet ExecuteDataSet(QueryInfo info);
    }
}
