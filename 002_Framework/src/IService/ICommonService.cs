/*
 * WCF service contract that combines lookups, saves, flush and evict with raw-query operations.
 * Because many parameters and results are typed as object or IList, WCF cannot infer the concrete
 * types from the signatures, so the ServiceKnownType attribute supplies them at runtime. Types are
 * passed as a Type, as a type-name string, or inside a QueryInfo. ExecuteRowMapper returns a
 * QueryInfo and not a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;

namespace Framework.IService
{
    /// <summary>
    /// WCF calls KnownTypesProvider.GetKnownTypes(ICustomAttributeProvider) to get the extra types
    /// it may serialize for operations of this contract.
    /// </summary>
    [ServiceContract(Namespace = "Contract.IService")]
    [ServiceKnownType("GetKnownTypes", typeof(KnownTypesProvider))]
    public interface ICommonService
    {
        /// <summary>
        /// The three cache methods have no OperationContract attribute, so WCF does not expose them
        /// as service operations.
        /// </summary>
        void AddCache(Object key, Object value);

        void RemoveCache(Object key);

        Object GetCache(Object key);

        [OperationContract]
        object FindOne(QueryInfo info);

        [OperationContract]
        object FindById(Type type, object id, string[] props, string[] exProps);

        [OperationContract]
        IList FindAll(string typeName);

        [OperationContract]
        IList FindList(QueryInfo info);

        [OperationContract]
        int GetTotalCount(QueryInfo info);

        [OperationContract]
        QueryInfo FindByQueryInfo(QueryInfo info);

        [OperationContract()]
        object SaveOrUpdate(object obj);

        [OperationContract]
        IList SaveOrUpdateAll(IList list);

        [OperationContract]
        object SaveOrUpdateRecursively(object obj, string[] props);

        [OperationContract()]
        void Flush();

        [OperationContract()]
        void Evict(object obj);

        /// <summary>
        /// 执行更新语句
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        [OperationContract]
        int ExecuteUpdate(QueryInfo info);


        /// <summary>
        /// 查询返回单行单列
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        [OperationContract]
        object ExecuteScalar(QueryInfo info);

        /// <summary>
        /// 查询返回多行实体Mapping
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        [OperationContract]
        QueryInfo ExecuteRowMapper(QueryInfo info, string mapTypeName);

        [OperationContract]
        int ExecuteNonQuery(QueryInfo info);

        [OperationContract]
        DataSet ExecuteDataSet(QueryInfo info);
    }
}
