/*
 * Generic counterpart of IClassicService: type parameters replace the Type arguments. The scalar,
 * row-count and DataSet queries stay non-generic.
 */
using System.Data;
using System.Collections;
using System.Collections.Generic;
namespace Framework.IService
{
    public interface IGenericService
    {
        T FindById<T>(object id);

        IList<T> FindAll<T>();

        IList<T> FindList<T>(QueryInfo info);

        /// <summary>
        /// The result is still a QueryInfo and not an IList&lt;T&gt;, so T only selects the type.
        /// The list it yields has to be read from the returned QueryInfo.
        /// </summary>
        QueryInfo FindByQueryInfo<T>(QueryInfo info);

        object SaveOrUpdate(object obj);

        void Flush();

        void Evict(object obj);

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
