/*
 * Non-generic data-access contract: the entity type is passed as a Type argument, queries are
 * described by a QueryInfo, and writes take plain objects. Raw-query methods return a scalar, an
 * affected-row count, a DataSet or a list.
 */
using System;
using System.Data;
using System.Collections;
namespace Framework.IDao
{
    public interface IClassicDao
    {
        object FindById(Type type, object id);

        object FindOne(QueryInfo info);

        IList FindAll(Type type);

        IList FindList(QueryInfo info);

        int GetTotalCount(QueryInfo info);

        object SaveOrUpdate(object obj);

        void Flush();

        void Evict(object obj);

        void Save(object obj);

        void Update(object obj);

        void Delete(object obj);

        int ExecuteUpdate(QueryInfo info);
        
        object ExecuteScalar(QueryInfo info);

        /// <summary>
        /// The Type argument does the job that the type parameter does in
        /// IGenericDao.ExecuteRowMapper&lt;T&gt;, so the returned IList is untyped.
        /// </summary>
        IList ExecuteRowMapper(QueryInfo info, Type type);

        int ExecuteNonQuery(QueryInfo info);

        DataSet ExecuteDataSet(QueryInfo info);
    }
}
