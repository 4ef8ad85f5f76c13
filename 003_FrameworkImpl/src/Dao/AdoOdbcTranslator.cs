using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Spring.Data.Common;

namespace Framework.Impl.Dao
{
    /// <summary>
    /// Rewrites commands for ODBC, whose parameters are '?' marks bound by position.
    /// </summary>
    internal class AdoOdbcTranslator
    {
        // ":name", but not the "::type" casts of PostgreSQL.
        private static readonly Regex NamedParameter = new Regex(@"(?<!:):([A-Za-z_]\w*)");

        /// <summary>
        /// Turns each ":name" into "?" and adds, in that order, a parameter holding that value;
        /// info.Parameters is put in the same order, by which FetchOutputParameters pairs them back.
        /// </summary>
        public static void ToOdbcTextCommand(IDbParameters ps, QueryInfo info, ref string commandText)
        {
            IDictionary<string, object> ordered = new Dictionary<string, object>();
            commandText = NamedParameter.Replace(commandText, delegate(Match m)
            {
                string name = m.Groups[1].Value;
                ps.Add(name, null).Value = ordered[name] = info.Parameters[name];
                return "?";
            });
            info.Parameters = ordered;
        }

        /// <summary>
        /// Turns the procedure name into "{call name(?,...)}", one mark per parameter, or
        /// "{? = call name(...)}" when RETURN_VALUE is among them; cursors are left out.
        /// </summary>
        public static void ToOdbcSPCommand(QueryInfo info, ref string commandText)
        {
            bool returns = false;
            int count = 0;
            foreach (string key in info.Parameters.Keys)
            {
                if (key == "RETURN_VALUE")
                    returns = true;
                else if (key.IndexOf("RETURN_CURSOR") < 0)
                    count++;
            }
            StringBuilder sb = new StringBuilder(returns ? "{? = call " : "{call ");
            sb.Append(commandText).Append('(');
            for (int i = 0; i < count; i++)
                sb.Append(i == 0 ? "?" : ",?");
            sb.Append(")}");
            commandText = sb.ToString();
        }
    }
}
