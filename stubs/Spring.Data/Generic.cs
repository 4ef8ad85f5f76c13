// Stand-in for Spring.NET's Spring.Data.Generic: the generic AdoTemplate and row mapper.
using System.Collections.Generic;
using System.Data;
using Spring.Data.Common;
using Spring.Data.Core;

namespace Spring.Data.Generic
{
    public interface IRowMapper<T>
    {
        T MapRow(IDataReader reader, int rowNum);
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

        /// <summary>A non-generic template over the same provider.</summary>
        public Spring.Data.Core.AdoTemplate ClassicAdoTemplate
        {
            // A new template on every get, so settings made on it do not persist; Spring.NET
            // returns the one classic template it wraps.
            get { return new Spring.Data.Core.AdoTemplate(DbProvider); }
        }

        public object ExecuteScalar(CommandType commandType, string commandText, IDbParameters parameters)
        {
            return ClassicAdoTemplate.ExecuteScalar(commandType, commandText, parameters);
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText, IDbParameters parameters)
        {
            return ClassicAdoTemplate.ExecuteNonQuery(commandType, commandText, parameters);
        }

        public IList<T> QueryWithRowMapper<T>(CommandType commandType, string commandText, IRowMapper<T> rowMapper, IDbParameters parameters)
        {
            return Query<T>(commandType, commandText, parameters, rowMapper.MapRow);
        }
    }
}
