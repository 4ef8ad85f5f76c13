// Stand-in for Spring.NET's Spring.Data.Common: the database provider and the parameter collection.
using System;
using System.Data;
using System.Data.Common;

namespace Spring.Data.Common
{
    public class DbMetadata
    {
        /// <summary>':' Oracle, '@' SQL Server, '?' ODBC.</summary>
        public string ParameterNamePrefix { get; set; }
    }

    public interface IDbProvider
    {
        DbProviderFactory Factory { get; }

        string ConnectionString { get; }

        DbMetadata DbMetadata { get; }
    }

    /// <summary>An ADO.NET provider factory with its connection string and parameter prefix.</summary>
    public class DbProvider : IDbProvider
    {
        private readonly DbMetadata dbMetadata = new DbMetadata();

        public DbProvider(DbProviderFactory factory, string connectionString, string parameterNamePrefix)
        {
            Factory = factory;
            ConnectionString = connectionString;
            dbMetadata.ParameterNamePrefix = parameterNamePrefix;
        }

        public DbProviderFactory Factory { get; set; }

        public string ConnectionString { get; set; }

        public DbMetadata DbMetadata
        {
            get { return dbMetadata; }
        }
    }

    public interface IDbParameters
    {
        int Count { get; }

        IDataParameter this[int index] { get; }

        /// <summary>The parameter with the provider's prefix before name.</summary>
        IDataParameter this[string name] { get; }

        IDataParameterCollection DataParameterCollection { get; }

        IDataParameter Add(string name, Enum parameterType);

        IDataParameter Add(string name, Enum parameterType, int size);
    }

    /// <summary>Parameters named with the provider's prefix, held until a template runs them.</summary>
    public class DbParameters : IDbParameters
    {
        private readonly IDbProvider provider;
        private readonly DbParameterCollection parameters;

        public DbParameters(IDbProvider provider)
        {
            this.provider = provider;
            parameters = provider.Factory.CreateCommand().Parameters;
        }

        public int Count
        {
            get { return parameters.Count; }
        }

        public IDataParameter this[int index]
        {
            get { return parameters[index]; }
        }

        public IDataParameter this[string name]
        {
            get { return parameters[PrefixedName(name)]; }
        }

        public IDataParameterCollection DataParameterCollection
        {
            get { return parameters; }
        }

        public IDataParameter Add(string name, Enum parameterType)
        {
            return Add(name, parameterType, 0);
        }

        public IDataParameter Add(string name, Enum parameterType, int size)
        {
            DbParameter p = provider.Factory.CreateParameter();
            p.ParameterName = PrefixedName(name);
            // Only a DbType sets the type here; any other enum, such as SqlDbType, is ignored and
            // the parameter keeps the provider's default, whereas Spring.NET sets the
            // provider-specific type.
            if (parameterType is DbType)
                p.DbType = (DbType)parameterType;
            if (size > 0)
                p.Size = size;
            parameters.Add(p);
            return p;
        }

        internal string PrefixedName(string name)
        {
            string prefix = provider.DbMetadata.ParameterNamePrefix;
            return name.StartsWith(prefix) ? name : prefix + name;
        }
    }
}
