/*
 * CommonService subclass that writes Warn-level log entries when a configured set of ids is read,
 * saved or updated, and otherwise behaves like the base service. The ids come from the
 * comma-separated InspectIds string, parsed lazily into a Hashtable. Queries are matched by the
 * parameter named InspectIdAlias, and entities by their id. On a match, reads log every property
 * of the returned object after the base call, saves log the entity before it is written, and
 * ExecuteUpdate logs the QueryInfo text.
 */
using System;
using System.Collections;
using System.Text;
using System.ComponentModel;

using Framework.Domain;
using Framework.IDao;
using Framework.IService;

using Common.Logging;
using Spring.Caching;

namespace Framework.Impl.Service
{
    /// <summary>
    /// 检查特定的数据实体转换
    /// </summary>
    public class InspectorService : CommonService
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(InspectorService));

        private IDictionary m_inspectId;//键是Id,值是TYPENAME
        private string m_alias;
        private string m_inspectIds;

        //键是Id,值是TYPENAME
        public string InspectIds
        {
            get { return m_inspectIds; }
            set { m_inspectIds = value; }
        }

        public IDictionary InspectId
        {
            get
            {
                // Built on first read from InspectIds, which must be set by then or Split throws
                // NullReferenceException. Keys are the raw pieces, so "1, 2" yields "1" and " 2".
                if (m_inspectId == null)
                {
                    // Filled before it is published, so another thread never sees a part of it.
                    IDictionary inspectId = new Hashtable();
                    string[] ids = this.InspectIds.Split(',');
                    foreach (string id in ids)
                        inspectId.Add(id, null);//文本框无特定类型
                    m_inspectId = inspectId;
                }
                return m_inspectId;
            }
            set { this.m_inspectId = value; }
        }

        public string InspectIdAlias
        {
            get
            {
                // A null or empty alias falls back to "Id".
                if (string.IsNullOrEmpty(m_alias))
                    m_alias = "Id";
                return m_alias;
            }
            set { this.m_alias = value; }
        }


        /// <summary>
        /// 根据查询条件获取一个实体对象.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public override object FindOne(QueryInfo info)
        {
            // Matches only when the parameter value equals one of the string keys under Hashtable
            // equality; the base call runs in both branches.
            if (info.Parameters.ContainsKey(InspectIdAlias)
                && InspectId.Contains(info.Parameters[InspectIdAlias]))
            {
                object result = base.FindOne(info);
                GetDescription("FindOne", result);
                return result;
            }
            return base.FindOne(info);
        }

        /// <summary>
        /// 根据实体类型和主键,获取一个实体.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="props"></param>
        /// <param name="exProps"></param>
        /// <returns></returns>
        public override object FindById(Type type, object id, string[] props, string[] exProps)
        {
            // The id is turned into a string before lookup, so numeric ids match their text in
            // InspectIds.
            if (InspectId.Contains(id.ToString()))
            {
                object result = base.FindById(type, id, props, exProps);
                GetDescription("FindById", result);
                return result;
            }
            return base.FindById(type, id, props, exProps);
        }

        public override object SaveOrUpdate(object obj)
        {
            Entity ent = obj as Entity;
            // Here ent.Id is looked up as it is, without ToString, so it matches only if it equals
            // one of the key strings.
            if (ent != null && ent.Id != null && InspectId.Contains(ent.Id))
            {
                GetDescription("SaveOrUpdate", ent);
            }
            return base.SaveOrUpdate(obj);
        }

        /// <summary>
        /// 根据QueryInfo执行.
        /// </summary>
        /// <param name="info">数据集合</param>
        /// <returns>是否执行成功</returns>
        public override int ExecuteUpdate(QueryInfo info)
        {
            if (info.Parameters.ContainsKey(InspectIdAlias)
                && InspectId.Contains(info.Parameters[InspectIdAlias]))
            {
                LOG.Warn("ExecuteUpdate " + Environment.NewLine + info.ToString());
            }
            return base.ExecuteUpdate(info);
        }

        /// <summary>
        /// Writes the operation, the full type name and each TypeDescriptor property with its
        /// value, one per line; a null object writes nothing.
        /// </summary>
        private void GetDescription(string op, object obj)
        {
            if (obj == null) return;

            StringBuilder sb = new StringBuilder(op);
            sb.Append("\t");
            sb.Append(obj.GetType().FullName);
            sb.Append(Environment.NewLine);

            PropertyDescriptorCollection pc = TypeDescriptor.GetProperties(obj);
            object val;
            foreach (PropertyDescriptor pd in pc)
            {
                val = pd.GetValue(obj);
                sb.AppendFormat("\t{0} : {1}", pd.Name, val);
                sb.Append(Environment.NewLine);
            }
            LOG.Warn(sb);
        }

    }
}
