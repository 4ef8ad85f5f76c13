/*
 * A data access object over two injected templates: NHibernate's HibernateTemplate for entity
 * saves, loads, and HQL or named queries, and an AdoTemplate for raw SQL and stored procedures
 * prepared through AdoAccessorHelper. A QueryInfo carries the query text, parameters, session
 * filters and paging. Its TotalCount doubles as a request flag: 1 asks for a count plus paging
 * and, on the ADO path, for output parameters to be copied back. Query methods fill
 * info.QueryObject as they go, so the same QueryInfo feeds the count query that follows. Entity
 * writes are routed by the Entity state flags in SaveOrUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Framework.IDao;
using Spring.Data.NHibernate;
using Framework.Domain;
using NHibernate;
using Spring.Data.Core;
using Spring.Data.Common;
using System.Data;
using System.Data.Common;
using NHibernate.Type;
using NHibernate.Util;
using NHibernate.Transform;
using NHibernate.Mapping;
using System.Text.RegularExpressions;

namespace Framework.Impl.Dao
{
    public class ClassicDao : IClassicDao
    {

        #region IHibernateTemplate 成员

        private HibernateTemplate hibernateTemplate;

        public HibernateTemplate HibernateTemplate
        {
            get { return hibernateTemplate; }
            set { hibernateTemplate = value; }
        }

        #endregion

        #region 通过id查询
        public object FindById(Type type, object id)
        {
            return HibernateTemplate.Load(type, id);
        }
        #endregion

        #region 通过对象查询所有
        public IList FindAll(Type type)
        {
            return HibernateTemplate.LoadAll(type);
        }
        #endregion

        #region 支持1)HQL 2)命名查询 3)CUSTOM SQL

        public object FindOne(QueryInfo info)
        {

            return HibernateTemplate.Execute(
             delegate(ISession session)
             {
                 IQuery query = null;
                 // Without a named query, HQL is built from info and each filter is enabled.
                 // Filters maps a parameter key to a filter name, and the filter receives the
                 // value stored under that key.
                 if (info.NamedQuery == null)
                 {
                     info.QueryObject = info.ToHQLString();
                     foreach (KeyValuePair<string, string> pair in info.Filters)
                         session.EnableFilter(pair.Value).SetParameter(pair.Key, info.Parameters[pair.Key]);
                     // QueryObject is kept without the ordering so that GetTotalCount can reuse
                     // it.
                     query = session.CreateQuery(info.QueryObject + info.ToOrderBy());
                 }
                 else
                     query = session.GetNamedQuery(info.NamedQuery);

                 ClassicDao.SetParameters(query, info, this.HibernateTemplate);
                 // UniqueResult returns null for no rows and throws if more than one row comes
                 // back.
                 return query.UniqueResult();
             }
            );
        }

        public IList FindList(QueryInfo info)
        {
            return (IList)this.HibernateTemplate.Execute(
              delegate(ISession session)
              {
                  IQuery query =null;
                  if (info.NamedQuery == null)
                  {
                      info.QueryObject = info.ToHQLString();
                      foreach (KeyValuePair<string, string> pair in info.Filters)
                          session.EnableFilter(pair.Value).SetParameter(pair.Key, info.Parameters[pair.Key]);
                      query = session.CreateQuery(info.QueryObject + info.ToOrderBy());
                  }
                  else
                      query =session.GetNamedQuery(info.NamedQuery);

                  ClassicDao.SetParameters(query, info, this.HibernateTemplate);

                  // Paging applies only to built HQL with TotalCount above 0. A value of 1 asks
                  // for a count and is replaced by the real total, while a larger value is taken
                  // as a known total. For example, StartRecord 20 and PageSize 10 fetch rows 21 to
                  // 30.
                  if (info.NamedQuery == null && info.TotalCount > 0)
                  {
                      if (info.TotalCount == 1)
                          info.TotalCount = GetTotalCount(info);
                      query.SetFirstResult(info.StartRecord);
                      query.SetMaxResults(info.PageSize);
                  }
                  return query.List();
              }
            );
        }

        /// <summary>
        /// COUNT的执行只能接受HQL和CUSTOM SQL
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int GetTotalCount(QueryInfo info)
        {
            // The cast requires the count to arrive as a boxed long before it is converted to int.
            return Convert.ToInt32((long)this.HibernateTemplate.Execute(
                 delegate(ISession session)
                 {
                     //最底层的通用实现了，只好取巧，自己写HQL
                     if (info.QueryObject == null)
                         throw new ArgumentNullException("QueryObject", "info.QueryObject can't not be null in GetTotalCount.");

                     // The search for lowercase "from" is case-sensitive; text without it is
                     // rebuilt from info.
                     if (info.QueryObject.IndexOf("from") < 0)
                         info.QueryObject = info.ToHQLString();
                     
                     // Everything from "from" onwards is kept behind a COUNT of CountField. With
                     // CountField "u.Id", "select u from User u where u.Age > :a" becomes "SELECT
                     // COUNT(u.Id) from User u where u.Age > :a". On the paths above, QueryObject
                     // holds no ordering.
                     string hql = string.Format("SELECT COUNT({0}) {1}", info.CountField,
                         info.QueryObject.Substring(info.QueryObject.IndexOf("from")));

                     // A NO_COUNT parameter names a condition, kept in info.Where under the same
                     // key, which is cut out of the count HQL. Its parameter is removed from info
                     // for good, so it is not bound to a query that no longer uses it.
                     if (info.Parameters.ContainsKey("NO_COUNT"))
                     {
                         hql = hql.Replace(info.Where["NO_COUNT"], string.Empty);
                         info.Parameters.Remove("NO_COUNT");
                     }
                    
                     // Filters are enabled as in the list query so that the count matches the rows
                     // it pages.
                     foreach (KeyValuePair<string, string> pair in info.Filters)
                         session.EnableFilter(pair.Value).SetParameter(pair.Key, info.Parameters[pair.Key]);
                     
                     IQuery query = session.CreateQuery(hql);
                     ClassicDao.SetParameters(query, info, this.HibernateTemplate);
                     // Clears any transformer SetParameters applied, since the result is a single
                     // scalar.
                     query.SetResultTransformer(null);

                    return query.UniqueResult();
                 }
             ));
        }

        /// <summary>
        /// Binds info.Parameters to an HQL or named query and applies an optional bean transformer;
        /// every query method here uses it.
        /// </summary>
        public static void SetParameters(IQuery q, QueryInfo info, HibernateAccessor accessor)
        {
            if (info.Transformer != null)
            {
                // Transformer may be a Type or a type name resolvable by Type.GetType; anything
                // that cannot be resolved throws.
                Type transtype = info.Transformer as Type;
                if (transtype == null && info.Transformer is string)
                    transtype = Type.GetType(info.Transformer as string);
                if (transtype == null)
                    throw new ArgumentException("Resultset 'Transformer' type could not be found.");

                q.SetResultTransformer(Transformers.AliasToBean(transtype));
            }

            if (info.NamedQuery != null)
            {
                StringBuilder newhql = null;
                bool hasChanged = false;
                IDictionary typingValues = null;
                string hqlIsnullsubstitute = " is null";
                // Rewrites apply only to matches after the first "where", which is found
                // case-insensitively.
                int wherePos = q.QueryString.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);
                foreach (KeyValuePair<string, object> kvp in info.Parameters)
                {
                    // In named queries, "= :p" with a null value is rewritten to "is null",
                    // because "= null" never matches; "<>", ">=" and the like are left as they are.
                    if ((wherePos > 0) && (kvp.Value == null))
                    {
                        bool findIsNull = false;
                        if (newhql == null)
                            newhql = new StringBuilder(q.QueryString);
                        // Matches an "=" not preceded by <, > or !, then optional spaces, then
                        // :key as a whole word. For example, "a.B = :b" becomes "a.B is null".
                        Regex re = new Regex(string.Format(@"(?<![<>!])(=)(\s*):{0}\b", kvp.Key));
                        MatchCollection matches = re.Matches(newhql.ToString());
                        // Replacing from the last match backwards keeps earlier match indexes
                        // valid, since " is null" differs in length from the text it replaces.
                        for (int i = matches.Count - 1; i > -1; i--)
                        {
                            Match m = matches[i];
                            if (m.Index > wherePos)
                            {
                                newhql.Replace(m.Value, hqlIsnullsubstitute, m.Index, m.Length);
                                hasChanged = true;
                                findIsNull = true;
                            }
                        }
                        if (findIsNull)
                        {
                            // A rewritten parameter is not bound; instead its key is added to the
                            // query's named-parameter map, which is fetched once per call.
                            if (typingValues == null)
                                typingValues = NHibernateHack.GetNamedParameterMap(q);
                            NHibernateHack.AddTypedValue(typingValues, kvp.Key);
                            continue;
                        }
                    }
                    // Null and string values are bound as AnsiString; for other types the type
                    // argument is null.
                    accessor.ApplyNamedParameterToQuery(q, kvp.Key, kvp.Value,
                        ((kvp.Value == null) || (kvp.Value is string)) ? NHibernateUtil.AnsiString : null);
                }
                // The new text is set once, after every parameter has been handled.
                if (hasChanged)
                    NHibernateHack.SetQueryString(q, newhql.ToString());
            }
            else
            {
                // For built HQL, keys that belong to filters are skipped, because they were bound
                // on the session filter.
                foreach (KeyValuePair<string, object> kvp in info.Parameters)
                    if (!info.Filters.ContainsKey(kvp.Key))
                        accessor.ApplyNamedParameterToQuery(q, kvp.Key, kvp.Value,
                            ((kvp.Value == null) || (kvp.Value is string)) ? NHibernateUtil.AnsiString : null);
            }
        }
        #endregion

        #region  public override object SaveOrUpdate(object vo)

        /// <summary>
        /// Only New, Deleted and Dirty are checked, in that order, so an entity that is both new
        /// and deleted is saved, and an unchanged one is left alone. A deleted entity yields null;
        /// otherwise the object itself is returned.
        /// </summary>
        public object SaveOrUpdate(object obj)
        {
            Entity entity = obj as Entity;
            if (entity == null)
                throw new ArgumentException("Obj should be inherit from class [Entity]!");

            if (entity.State.New)
                Save(obj);
            else if (entity.State.Deleted)
                Delete(obj);
            else if (entity.State.Dirty)
                Update(obj);
            if(entity.State.Deleted)
                return null;
            else
                return obj;
        }
        #endregion

        #region void Flush()
        public void Flush()
        {
            this.HibernateTemplate.Flush();
        }
        #endregion

        #region public void Evict(object obj)
        public void Evict(object obj)
        {
            this.HibernateTemplate.Evict(obj);
        }
        #endregion

        #region private int GetUserCount()

        private int GetUserCount()
        {
            int count = 0;

            // Checks the field rather than the property, so a missing AdoTemplate gives 0 instead
            // of an exception.
            if (this.adoTemplate != null)
            {
                QueryInfo info = new QueryInfo();
                info.CustomSQL = "select count(*) from SYS_USER";
                count = Convert.ToInt32(this.ExecuteScalar(info));
            }

            return count;
        }
        #endregion

        #region public void Save(object obj)
        public void Save(object obj)
        {
            this.HibernateTemplate.Save(obj);
        }
        #endregion

        #region  public void Update(object obj)
        public void Update(object obj)
        {
            this.HibernateTemplate.Update(obj);
        }
        #endregion

        #region public void Delete(object obj)
        public void Delete(object obj)
        {
            this.HibernateTemplate.Delete(obj);
        }
        #endregion

        #region public override void ExecuteUpdate(QueryInfo info)
        public int ExecuteUpdate(QueryInfo info)
        {
            // Runs an HQL or named bulk statement, with the same building and binding as the
            // finders, and returns the affected row count.
            return (int)this.HibernateTemplate.Execute(
                delegate(ISession session)
                {
                    IQuery query = null;
                    if (info.NamedQuery == null)
                    {
                        info.QueryObject = info.ToHQLString();
                        foreach (KeyValuePair<string, string> pair in info.Filters)
                            session.EnableFilter(pair.Value).SetParameter(pair.Key, info.Parameters[pair.Key]);
                        query = session.CreateQuery(info.QueryObject + info.ToOrderBy());
                    }
                    else
                        query = session.GetNamedQuery(info.NamedQuery);

                    ClassicDao.SetParameters(query, info, this.HibernateTemplate);
                    return query.ExecuteUpdate();
                }
            );
        }
        #endregion
        #region 多数据库CustomSQL或直接运行存储过程

        public object ExecuteScalar(QueryInfo info)
        {
            // PrepareCommand must run first, because it leaves the executable text in
            // info.QueryObject.
            IDbParameters ps = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);

            // A named query runs as a stored procedure, and built text runs as plain SQL.
            object result = AdoTemplate.ExecuteScalar(info.NamedQuery == null
                       ? CommandType.Text : CommandType.StoredProcedure,
                       info.QueryObject, ps);

            // A TotalCount of 1 also asks for output values to be copied back into
            // info.Parameters.
            if (info.TotalCount == 1)
                AdoAccessorHelper.FetchOutputParameters(ps, info);

            return result;
        }

        public IList ExecuteRowMapper(QueryInfo info, Type type)
        {
            IDbParameters ps = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);
            
            ClassicRowMapper rowMapper = new ClassicRowMapper(type);
            string orderBy = info.ToOrderBy();

            bool hasTotalCountAndOutputPara = false;
            // A TotalCount of 1 asks for a count and a page; for stored procedures it only
            // triggers reading the outputs back.
            if (info.TotalCount == 1)
            {
                hasTotalCountAndOutputPara = true;

                if (info.NamedQuery == null)
                {
                    #region 找出countSQL,将totalCount准备好在RowMapper中限制取出的数据
                    // The count SQL keeps everything from the first "from", in any case, so
                    // "select a,b from T where x=@x" becomes "SELECT COUNT(CountField) from T
                    // where x=@x". It runs with the same parameters.
                    int j = info.QueryObject.IndexOf("from", StringComparison.InvariantCultureIgnoreCase);
                    string countsql = string.Format("SELECT COUNT({0}) {1}",
                        info.CountField, info.QueryObject.Substring(j));
                    info.TotalCount = Convert.ToInt32(AdoTemplate.ExecuteScalar(CommandType.Text, countsql, ps));

                    //当parameterNamePrefix为配置的数据库分页SQL时,不用动态限制取出的数据量,只有?为分页时使用MapRow取一页数据
                    orderBy = AdoAccessorHelper.BuildPagingSQL(AdoTemplate, info);

                    // ODBC SQL carries no paging, so the window is handed to the row mapper as
                    // Start and Limit.
                    if (AdoTemplate.DbProvider.DbMetadata.ParameterNamePrefix == "?")
                    {
                        rowMapper.Start = info.StartRecord;
                        rowMapper.Limit = info.PageSize;
                    }
                    #endregion
                }
            }

            // QueryObject plus orderBy is one of three things: the paged SQL, the ODBC SQL with
            // its ordering, or the unpaged SQL with the original ordering.
            IList ret = AdoTemplate.QueryWithRowMapper(info.NamedQuery == null
                        ? CommandType.Text : CommandType.StoredProcedure,
                        info.QueryObject + orderBy, rowMapper, ps);

            // Outputs are read only after the query has run, once the provider has filled them.
            if (hasTotalCountAndOutputPara)
                AdoAccessorHelper.FetchOutputParameters(ps, info);

            return ret;
        }

        public int ExecuteNonQuery(QueryInfo info)
        {
            IDbParameters ps = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);

            int result = AdoTemplate.ExecuteNonQuery(info.NamedQuery == null
                         ? CommandType.Text : CommandType.StoredProcedure,
                         info.QueryObject, ps);

            // This is the same flag as in ExecuteScalar: a TotalCount of 1 copies output values
            // back.
            if (info.TotalCount == 1)
                AdoAccessorHelper.FetchOutputParameters(ps, info);

            return result;
        }

        public DataSet ExecuteDataSet(QueryInfo info)
        {
            IDbParameters ps = AdoAccessorHelper.PrepareCommand(AdoTemplate, info);

            DataSet ds = new DataSet();
            string orderBy = info.ToOrderBy();
            bool hasTotalCountAndOutputPara = false;
            int i;
            if (info.TotalCount == 1)
            {
                hasTotalCountAndOutputPara = true;

                if (info.NamedQuery == null)
                {
                    i = info.QueryObject.IndexOf("from", StringComparison.InvariantCultureIgnoreCase);
                    // A missing from clause is reported here, before Substring would fail on a
                    // negative index.
                    if (i < 0)
                        throw new ArgumentException("'from' clause is not found in 'CustomSQL'.");

                    string countsql = string.Format("SELECT COUNT({0}) {1}",
                        info.CountField, info.QueryObject.Substring(i));
                    info.TotalCount =
                        Convert.ToInt32(adoTemplate.ExecuteScalar(CommandType.Text, countsql, ps));

                    // No client-side window is set here, so with ODBC the data set receives every
                    // row, followed by the returned ordering.
                    orderBy = AdoAccessorHelper.BuildPagingSQL(AdoTemplate, info);
                }
            }

            i = AdoTemplate.DataSetFillWithParameters(ds, info.NamedQuery == null
                    ? CommandType.Text : CommandType.StoredProcedure,
                    info.QueryObject + orderBy, ps);

            if (hasTotalCountAndOutputPara)
                AdoAccessorHelper.FetchOutputParameters(ps, info);

            return ds;
        }

        #endregion

        #region adoTemplate
        private AdoTemplate adoTemplate;

        /// <summary>
        /// Reading this before injection throws a configuration error, so each ADO method fails
        /// fast when no template is set.
        /// </summary>
        public AdoTemplate AdoTemplate
        {
            get
            {
                if (adoTemplate == null)
                    throw new Exception("'ClassicDAO'未被注入AdoTemplate属性,请检查Spring配置.");
                return adoTemplate;
            }
            set { adoTemplate = value; }
        }
        #endregion

        private int currentCapacity = -1;
    }
}
