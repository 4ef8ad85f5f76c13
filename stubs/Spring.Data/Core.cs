// Stand-in for Spring.NET's Spring.Data.Core (AdoAccessor, AdoTemplate) and Spring.Data.IRowMapper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Spring.Data.Common;

namespace Spring.Data
{
    public interface IRowMapper
    {
        object MapRow(IDataReader reader, int rowNum);
    }
}

namespace Spring.Data.Core
{
    public abstract class AdoAccessor
    {
        public IDbProvider DbProvider { get; set; }

        public IDbParameters CreateDbParameters()
        {
            return new DbParameters(DbProvider);
        }

        /// <summary>The procedure's parameters as the provider's command builder finds them, named with the prefix.</summary>
        public IDataParameter[] DeriveParameters(string procedureName, bool includeReturnParameter)
        {
            DbCommandBuilder builder = DbProvider.Factory.CreateCommandBuilder();
            MethodInfo derive = builder.GetType().GetMethod("DeriveParameters", BindingFlags.Public | BindingFlags.Static);
            DbParameters names = new DbParameters(DbProvider);
            return Execute(CommandType.StoredProcedure, procedureName, null, delegate(DbCommand cmd)
            {
                derive.Invoke(null, new object[] { cmd });
                List<IDataParameter> result = new List<IDataParameter>();
                foreach (DbParameter p in cmd.Parameters)
                {
                    if (p.Direction == ParameterDirection.ReturnValue && !includeReturnParameter)
                        continue;
                    p.ParameterName = names.PrefixedName(p.ParameterName.TrimStart('@', ':', '?'));
                    result.Add(p);
                }
                return result.ToArray();
            });
        }

        /// <summary>
        /// Runs the action on a command over a new connection. The parameters move into the command
        /// for the call and come back afterwards with their output values.
        /// </summary>
        internal T Execute<T>(CommandType commandType, string commandText, IDbParameters parameters, Func<DbCommand, T> action)
        {
            // A new connection opens for every call; Spring.NET's template would instead use the
            // connection bound to a running Spring-managed transaction.
            using (DbConnection connection = DbProvider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbProvider.ConnectionString;
                connection.Open();
                using (DbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = commandType;
                    cmd.CommandText = commandText;
                    DbParameter[] moved = new DbParameter[parameters == null ? 0 : parameters.Count];
                    DbParameterCollection held = parameters == null ? null : (DbParameterCollection)parameters.DataParameterCollection;
                    if (held != null)
                    {
                        held.CopyTo(moved, 0);
                        held.Clear();
                        cmd.Parameters.AddRange(moved);
                    }
                    try
                    {
                        // Provider exceptions reach the caller as thrown; Spring.NET's template
                        // translates them into its DataAccessException hierarchy.
                        return action(cmd);
                    }
                    finally
                    {
                        if (held != null)
                        {
                            cmd.Parameters.Clear();
                            held.AddRange(moved);
                        }
                    }
                }
            }
        }

        internal IList<T> Query<T>(CommandType commandType, string commandText, IDbParameters parameters, Func<IDataReader, int, T> mapRow)
        {
            return Execute(commandType, commandText, parameters, delegate(DbCommand cmd)
            {
                List<T> result = new List<T>();
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    int rowNum = 0;
                    while (reader.Read())
                        result.Add(mapRow(reader, rowNum++));
                }
                return result;
            });
        }
    }

    public class AdoTemplate : AdoAccessor
    {
        public AdoTemplate()
        {
        }

        public AdoTemplate(IDbProvider provider)
        {
            DbProvider = provider;
        }

        public object ExecuteScalar(CommandType commandType, string commandText, IDbParameters parameters)
        {
            return Execute(commandType, commandText, parameters, delegate(DbCommand cmd) { return cmd.ExecuteScalar(); });
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText, IDbParameters parameters)
        {
            return Execute(commandType, commandText, parameters, delegate(DbCommand cmd) { return cmd.ExecuteNonQuery(); });
        }

        public IList QueryWithRowMapper(CommandType commandType, string commandText, IRowMapper rowMapper, IDbParameters parameters)
        {
            return new ArrayList((ICollection)Query<object>(commandType, commandText, parameters, rowMapper.MapRow));
        }

        /// <summary>Fills the data set through the provider's data adapter; returns the rows added.</summary>
        public int DataSetFillWithParameters(DataSet dataSet, CommandType commandType, string commandText, IDbParameters parameters)
        {
            return Execute(commandType, commandText, parameters, delegate(DbCommand cmd)
            {
                DbDataAdapter adapter = DbProvider.Factory.CreateDataAdapter();
                adapter.SelectCommand = cmd;
                return adapter.Fill(dataSet);
            });
        }
    }
}
