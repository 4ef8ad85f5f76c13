/*
 * Service-level counterpart of IClassicDao's reads and raw queries. FindByQueryInfo returns a
 * QueryInfo rather than a list, which matches the shape of the FindByQueryInfo delegate.
 */
using System;
using System.Collections;
using System.Data;
namespace Framework.IService
{
    public interface IClassicService
    {
        object FindById(Type type, object id);

        IList FindAll(Type type);

        IList FindList(QueryInfo info);

        QueryInfo FindByQueryInfo(QueryInfo info);

        object SaveOrUpdate(object obj);

        void Flush();

        void Evict(object obj);

        object ExecuteScalar(QueryInfo info);

        IList ExecuteRowMapper(QueryInfo info, Type type);

        int ExecuteNonQuery(QueryInfo info);

        DataSet ExecuteDataSet(QueryInfo info);
    }
}
