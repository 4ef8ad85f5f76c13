/*
 * Turns a QueryInfo into ADO.NET parameters and command text, wraps that text for paging, and
 * copies output values back afterwards. PrepareCommand picks the ad-hoc SQL branch or the
 * stored-procedure branch and leaves the final text in info.QueryObject. Callers may then call
 * BuildPagingSQL, execute the command, and pass the same parameter collection to
 * FetchOutputParameters. The provider is told apart by its parameter name prefix: "?" means ODBC,
 * ":" means Oracle, and any other prefix takes the SQL Server path. The Oracle cursor type, and
 * the property that sets it, are found by reflection once and kept in static fields shared by all
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Spring.Data.Common;
using Spring.Data.Core;

namespace Framework.Impl.Dao
{
    internal class AdoAccessorHelper
    {
        /// <summary>
        /// Holds the cached cursor member of the provider's Oracle type enum, or string.Empty when
        /// the parameter type has no such property; it is null until the first lookup.
        /// </summary>
        private static object frefCursor = null;
        /// <summary>
        /// Holds the cached OracleType or OracleDbType property of the parameter type; it stays
        /// null when neither exists.
        /// </summary>
        private static System.Reflection.PropertyInfo foracleDbTypeInfo = null;

        /// <summary>
        /// 将查询参数和查询对象填充进IDBParameter集合准备执行
        /// 查询对象编译出来从info.QueryObject取出
        /// </summary>
        /// <param name="info">查询参数集合</param>
        /// <returns>IDBParameter集合</returns>
        public static IDbParameters PrepareCommand(AdoAccessor adoTemplate, QueryInfo info)
        {
            string commandText;
            IDbParameters ps;
            // A null NamedQuery means ad-hoc SQL built from info. Otherwise NamedQuery is the
            // procedure command text, and a non-null info.QueryObject on entry names the procedure
            // whose parameters are derived from the database.
            if (info.NamedQuery == null)
            {
                commandText = info.ToSQLString();
                ps = PrepareCmdParameters(adoTemplate, info, ref commandText);
            }
            else
            {
                commandText = info.NamedQuery;
                ps = PrepareSPParameters(adoTemplate, info, ref commandText);
            }
            // Overwrites QueryObject with the text to run, which callers execute and
            // BuildPagingSQL wraps; any procedure name read from it during derivation is not kept.
            info.QueryObject = commandText;

            return ps;
        }

        /// <summary>
        /// Rebuilds info.Parameters from the executed parameters so that output values reach the
        /// caller; the first character of the first name decides how names map back to keys.
        /// </summary>
        public static void FetchOutputParameters(IDbParameters ps, QueryInfo info)
        {
            // With no parameters, info.Parameters is left unchanged.
            if (ps.Count == 0) return;
            string prefix = ps[0].ParameterName.Substring(0, 1);

            IDictionary<string, object> parameters = new Dictionary<string, object>();
            int k;
            // ODBC names are positional, so the k-th key of info.Parameters without RETURN_CURSOR
            // is paired with ps[k]; this relies on the keys and ps being in the same order.
            if (prefix == "?")
            {
                k = 0;
                foreach (string key in info.Parameters.Keys)
                {
                    if (key.IndexOf("RETURN_CURSOR") > -1) continue;
                    parameters.Add(key, ps[k].Value);
                    k++;
                }
            }
            else if (prefix == ":" || prefix == "@")
            {
                // Names with ':' or '@' drop their one-character prefix, so "@total" is stored as
                // "total"; cursor parameters are left out.
                k = 0; 
                for (; k < ps.Count; k++)
                {
                    if (ps[k].ParameterName.IndexOf("RETURN_CURSOR") > -1) continue;
                    parameters.Add(ps[k].ParameterName.Substring(1), ps[k].Value);
                }
            }
            else
            {
                // Any other prefix means the names were added bare, so they become keys unchanged.
                k = 0;
                for (; k < ps.Count; k++)
                {
                    if (ps[k].ParameterName.IndexOf("RETURN_CURSOR") > -1) continue;
                    parameters.Add(ps[k].ParameterName, ps[k].Value);
                }
            }
            // The old dictionary is replaced: cursor entries disappear, and every other value is
            // whatever its parameter holds after execution.
            info.Parameters = parameters;
        }

        #region 分页的所有逻辑

        /// <summary>
        /// Pages info.QueryObject and returns the ordering the caller still appends: the paging
        /// wrappers hold it, while ODBC pages on the client and keeps it after the SQL.
        /// </summary>
        public static string BuildPagingSQL(AdoAccessor adoTemplate, QueryInfo info)
        {
            // On the callers shown, TotalCount here is the real row count already fetched, not the
            // request flag 1.
            int recordCount = info.TotalCount;
            int startRecord = info.StartRecord;
            int pageSize = info.PageSize;

            // A start past the end moves to the last page start, e.g. 25 rows, page size 10, start
            // 30 gives 20; 20 rows gives 10.
            if (recordCount <= startRecord)
            {
                startRecord = Math.Max(recordCount - 1, 0) / pageSize;
                startRecord = startRecord * pageSize;
                info.StartRecord = startRecord;
            }

            // The last page shrinks to the rows left; for example, 25 rows, start 20 and page 10
            // give 5. The SQL Server wrapper depends on this, since its reversed TOP 10 would
            // otherwise return rows 16 to 25. With no rows the remainder is 0 and the page size
            // stays.
            int remainder = recordCount - startRecord;
            if (remainder > 0 && remainder < pageSize)
                pageSize = remainder;

            string paraNamePrefix = adoTemplate.DbProvider.DbMetadata.ParameterNamePrefix;
            if (paraNamePrefix == "?")
            {
                //ODBC不在SQL中分页，分页由客户端处理
                return info.ToOrderBy();
            }
            else if (paraNamePrefix == ":") //oracle分页
            {
                // The ordering goes inside the innermost query so that rownum counts ordered rows.
                // For start 20 and size 5, rownum 1 to 25 are kept, then rn above 20, which gives
                // rows 21 to 25.
                info.QueryObject = string.Format("SELECT r2.* FROM ( SELECT rownum rn,r1.* FROM ( {2} ) r1 WHERE rownum <= {0} ) r2 WHERE r2.rn > {1}",
                   startRecord + pageSize,
                   startRecord,
                   info.QueryObject + info.ToOrderBy()
                   );
            }
            else//SQL Server 2000分页
            {
                // SQL Server 2000 has no row-offset syntax, so paging works by reversing the
                // ordering, and that cannot be done without one.
                if (info.OrderBy.Count == 0)
                    throw new Exception("'order by' must be supplied for sql server 2000 paging.");

                StringBuilder orderby = new StringBuilder();
                StringBuilder orderby2 = new StringBuilder();
                // Each term loses any alias before its first dot, because the outer queries see
                // only r1 and r2 columns. Each also gets a reversed twin: DESC becomes ASC, ASC
                // becomes DESC, and a bare term gets DESC. For example, "u.Name" yields "Name" and
                // "Name DESC". Only upper-case ASC and DESC are recognised.
                for (int i = 0; i < info.OrderBy.Count; i++)
                {
                    string order = info.OrderBy[i];
                    if (order.IndexOf(".") > 0)
                        order = order.Substring(order.IndexOf(".") + 1);
                    orderby.Append(order);
                    if (order.IndexOf(" DESC") > -1)
                        orderby2.Append(order.Replace(" DESC", " ASC"));
                    else if (order.IndexOf(" ASC") > -1)
                        orderby2.Append(order.Replace(" ASC", " DESC"));
                    else
                        orderby2.Append(order + " DESC");
                    orderby.Append(",");
                    orderby2.Append(",");
                }
                // Drops the trailing comma left by the loop; the lists are not empty because of
                // the check above.
                orderby.Remove(orderby.Length - 1, 1);
                orderby2.Remove(orderby2.Length - 1, 1);

                // The inner TOP start+size keeps the first rows in the original order, the middle
                // TOP size takes the last of them by the reversed order, and the outer query
                // restores the order. For start 20 and size 5 this is TOP 25, then its last 5,
                // which are rows 21 to 25. Substring(6) drops the leading SELECT keyword of
                // QueryObject.
                info.QueryObject = string.Format("SELECT r2.* FROM(SELECT TOP {0} r1.* FROM(SELECT TOP {1} {2}) r1 ORDER BY {3})r2 ORDER BY {4}",
                  pageSize,
                  startRecord + pageSize,
                  info.QueryObject.Substring(6) + info.ToOrderBy(),
                  orderby2,
                  orderby
                  );
            }
            // The ordering is already inside the paged SQL, so nothing is left to append.
            return string.Empty;
        }

        #endregion

        #region PrepareCommand各类数据库的处理分支

        private static IDbParameters PrepareCmdParameters(AdoAccessor adoTemplate, QueryInfo info, ref string commandText)
        {
            if (adoTemplate == null) throw new Exception("AdoTemplate is not well configured.");

            string paraNamePrefix = adoTemplate.DbProvider.DbMetadata.ParameterNamePrefix;

            IDbParameters ps = adoTemplate.CreateDbParameters();
            if (paraNamePrefix != "?")
            {
                // Query text is written with ':' names and rewritten to the provider prefix, e.g.
                // "@" for SQL Server; only the parameters' names are rewritten, so a colon in a
                // literal such as '12:30' stays.
                if (paraNamePrefix != ":")
                    foreach (string name in info.Parameters.Keys)
                        commandText = Regex.Replace(commandText, ":" + Regex.Escape(name) + @"\b", paraNamePrefix + name);

                foreach (KeyValuePair<string, object> p in info.Parameters)
                {
                    // Parameters are added under their bare key names and bound to the caller's
                    // values.
                    ps.Add(p.Key, null).Value = p.Value;
                    if (p.Value is DateTime)
                    {
                        // DateTime values are bound as DateTime, so the time part is kept.
                        ps[p.Key].DbType = DbType.DateTime;
                    }
                }
            }
            else
            {
                #region ODBC参数按顺序填充,参考OracleOleDB的简陋实现
                // ODBC binds by position, so the translator fills ps and may rewrite commandText
                // to match.
                AdoOdbcTranslator.ToOdbcTextCommand(ps, info, ref commandText);
                #endregion
            }

            return ps;
        }

        private static IDbParameters PrepareSPParameters(AdoAccessor adoTemplate, QueryInfo info, ref string commandText)
        {
            string paraNamePrefix = adoTemplate.DbProvider.DbMetadata.ParameterNamePrefix;

            IDbParameters ps = adoTemplate.CreateDbParameters();

            // Derivation replaces info.Parameters with the procedure's own list, so the loop below
            // binds the parameters in the procedure's order.
            if (info.QueryObject != null)//明确了存储过程名字
                DeriveSPParameters(adoTemplate, info);

            #region 放入已经赋有参数值的参数
            foreach (string pn in info.Parameters.Keys)
            {
                object v = info.Parameters[pn];
                // Size is the length of the value as a string (42 gives 2), or 1999 for null and
                // DBNull so that output parameters have room for a value.
                IDataParameter p = ps.Add(pn, null, v != null && v != DBNull.Value ? v.ToString().Length : 1999);
                // A DbType value only declares the parameter type; the parameter is then bound
                // with DBNull as an input.
                if (v is DbType)
                {
                    p.DbType = (DbType)v;
                    v = null;
                }
                // Two names are reserved: RETURN_VALUE receives the return value and RETURN_CURSOR
                // becomes an output cursor. Any other parameter passed DBNull.Value is an output,
                // and the rest are inputs.
                if (pn == "RETURN_VALUE")
                    p.Direction = ParameterDirection.ReturnValue;
                else if (pn == "RETURN_CURSOR")
                {
                    //数据库不支持游标类型时去掉该参数
                    object refCursor = GetRefCursor(p);
                    // An empty-string cursor means the parameter type has neither Oracle property,
                    // so the cursor parameter is removed and not bound.
                    if (string.Empty.Equals(refCursor))
                    {
                        ps.DataParameterCollection.Remove(p);
                        continue;
                    }

                    // Sets the provider-specific type through reflection, because either Oracle
                    // parameter class may be in use.
                    GetOracleDbTypeInfo(p).SetValue(p, refCursor, null);
                    p.Direction = ParameterDirection.Output;
                }
                else
                    p.Direction = v == DBNull.Value ? ParameterDirection.Output : ParameterDirection.Input;
                // Nulls, including those left by DbType markers, are sent as DBNull.
                p.Value = v == null ? DBNull.Value : v;
            }
            #endregion

            if (paraNamePrefix == "?")
            {
                #region ODBC参数按顺序填充,参考OracleOleDB的简陋实现
                // For ODBC the translator rewrites the procedure text; the parameters stay as they
                // were added.
                AdoOdbcTranslator.ToOdbcSPCommand(info, ref commandText);
                #endregion
            }

            return ps;
        }

        #endregion

        #region oracle因为引用的两种oracle的dll,所以要动态获取RefCursor

        /// <summary>
        /// Runs the reflection lookup on first use and returns the cached cursor value.
        /// </summary>
        private static object GetRefCursor(IDataParameter p)
        {
            if (frefCursor == null)
                GetOracleDbTypeInfo(p);
            return frefCursor;
        }

        private static PropertyInfo GetOracleDbTypeInfo(IDataParameter p)
        {
            if (foracleDbTypeInfo == null)
            {
                // The property is published only after the cursor value, so a caller that sees the
                // property also sees the cursor.
                Type t = p.GetType();
                // The first parameter type seen decides for the whole process. OracleType maps to
                // its Cursor member, OracleDbType to RefCursor, and neither to string.Empty. In
                // that last case the property cache stays null, so this block runs again on the
                // next call.
                PropertyInfo typeInfo = t.GetProperty("OracleType");
                if (typeInfo != null)
                    frefCursor = Enum.Parse(typeInfo.PropertyType, "Cursor");
                else
                {
                    typeInfo = t.GetProperty("OracleDbType");
                    if (typeInfo != null)
                        frefCursor = Enum.Parse(typeInfo.PropertyType, "RefCursor");
                    else
                        frefCursor = string.Empty;
                }
                foracleDbTypeInfo = typeInfo;
            }
            return foracleDbTypeInfo;
        }
        #endregion

        /// <summary>
        /// 确认commandText中的存储过程的参数
        /// </summary>
        /// <returns></returns>
        private static void DeriveSPParameters(AdoAccessor adoTemplate, QueryInfo info)
        {
            // Asks the database for the procedure's parameters, then rebuilds info.Parameters in
            // that order with each name stripped of its one-character prefix. Each value comes
            // from the caller's dictionary, or is null when absent, and caller keys the procedure
            // lacks are dropped.
            IDataParameter[] ps = adoTemplate.DeriveParameters(info.QueryObject, true);

            IDictionary<string, object> paramertes = new Dictionary<string, object>();
            object v = null;
            for (int i = 0; i < ps.Length; i++)
            {
                string n = ps[i].ParameterName.Substring(1);
                // A failed TryGetValue resets v to null, so no value carries over from the
                // previous name.
                info.Parameters.TryGetValue(n, out v);
                paramertes.Add(n, v);
            }

            info.Parameters = paramertes;
        }
    }
}
