using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Framework
{
    /// <summary>
    /// One query for the DAOs: an HQL statement or entity name, custom SQL or a named query, with its
    /// parameters, condition fragments, filters, ordering and paging; the results come back in List.
    /// </summary>
    [DataContract(Namespace = "Contract.Domain")]
    public class QueryInfo
    {
        private static readonly Regex WhereClause = new Regex(@"\bwhere\b", RegexOptions.IgnoreCase);
        private static readonly Regex EntityName = new Regex(@"^\s*[\w.]+(\s+\w+)?\s*$");

        private IDictionary<string, object> parameters;
        private IDictionary<string, string> where;
        private IDictionary<string, string> filters;
        private List<string> orderBy;
        private string countField;

        /// <summary>HQL statement or entity name; the DAOs overwrite it with the statement they run.</summary>
        [DataMember]
        public string QueryObject { get; set; }

        /// <summary>SQL text for the ADO calls.</summary>
        [DataMember]
        public string CustomSQL { get; set; }

        /// <summary>Mapped named query for HQL, stored procedure name for ADO; null for built queries.</summary>
        [DataMember]
        public string NamedQuery { get; set; }

        /// <summary>Values bound by name; the key "NO_COUNT" is a flag, see Where.</summary>
        [DataMember]
        public IDictionary<string, object> Parameters
        {
            get { return parameters ?? (parameters = new Dictionary<string, object>()); }
            set { parameters = value; }
        }

        /// <summary>Condition fragments with their connectors, e.g. " and u.Age > :Age".</summary>
        [DataMember]
        public IDictionary<string, string> Where
        {
            get { return where ?? (where = new Dictionary<string, string>()); }
            set { where = value; }
        }

        /// <summary>Parameter name to NHibernate filter name.</summary>
        [DataMember]
        public IDictionary<string, string> Filters
        {
            get { return filters ?? (filters = new Dictionary<string, string>()); }
            set { filters = value; }
        }

        /// <summary>Order entries such as "u.Name" or "u.Age DESC".</summary>
        [DataMember]
        public List<string> OrderBy
        {
            get { return orderBy ?? (orderBy = new List<string>()); }
            set { orderBy = value; }
        }

        [DataMember]
        public string CountField
        {
            get { return string.IsNullOrEmpty(countField) ? "*" : countField; }
            set { countField = value; }
        }

        /// <summary>1 asks the DAO to count and page; the DAO then puts the count here.</summary>
        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public int StartRecord { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        /// <summary>A Type or a type name for the AliasToBean result transformer.</summary>
        [DataMember]
        public object Transformer { get; set; }

        [DataMember]
        public string[] InitProps { get; set; }

        [DataMember]
        public string[] UnInitProps { get; set; }

        [DataMember]
        public IList List { get; set; }

        public string ToHQLString()
        {
            string hql = QueryObject ?? string.Empty;
            if (hql.IndexOf("from", StringComparison.OrdinalIgnoreCase) < 0 && EntityName.IsMatch(hql))
                hql = "from " + hql;
            return AppendWhere(hql);
        }

        public string ToSQLString()
        {
            return AppendWhere(CustomSQL ?? string.Empty);
        }

        public string ToOrderBy()
        {
            if (OrderBy.Count == 0)
                return string.Empty;
            return " order by " + string.Join(",", OrderBy.ToArray());
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(NamedQuery ?? QueryObject ?? CustomSQL);
            foreach (string fragment in Where.Values)
                sb.Append(fragment);
            sb.Append(ToOrderBy());
            foreach (KeyValuePair<string, object> p in Parameters)
                sb.AppendFormat("{0}\t{1} = {2}", Environment.NewLine, p.Key, p.Value);
            return sb.ToString();
        }

        private string AppendWhere(string statement)
        {
            if (Where.Count == 0)
                return statement;
            StringBuilder sb = new StringBuilder(statement);
            if (!WhereClause.IsMatch(statement))
                sb.Append(" where 1=1");
            foreach (string fragment in Where.Values)
                sb.Append(fragment);
            return sb.ToString();
        }
    }
}
