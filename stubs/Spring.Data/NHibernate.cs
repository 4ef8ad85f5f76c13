// Stand-in for Spring.NET's Spring.Data.NHibernate: HibernateAccessor and HibernateTemplate over NHibernate.
using System;
using System.Collections;
using NHibernate;
using NHibernate.Type;
using Spring.Data.NHibernate.Support;

namespace Spring.Data.NHibernate
{
    public delegate object HibernateDelegate(ISession session);

    public abstract class HibernateAccessor
    {
        public ISessionFactory SessionFactory { get; set; }

        /// <summary>
        /// Binds the value by name (a collection as a list, with the type when given); names the
        /// query does not declare are left out.
        /// </summary>
        public void ApplyNamedParameterToQuery(IQuery queryObject, string paramName, object value, IType type)
        {
            if (Array.IndexOf(queryObject.NamedParameters, paramName) < 0)
                return;
            IEnumerable list = value as ICollection;
            if (list != null && !(value is byte[]))
            {
                if (type != null)
                    queryObject.SetParameterList(paramName, list, type);
                else
                    queryObject.SetParameterList(paramName, list);
            }
            else if (type != null)
                queryObject.SetParameter(paramName, value, type);
            else
                queryObject.SetParameter(paramName, value);
        }

        /// <summary>
        /// Runs the action on the session of the thread's open SessionScope, else on a new session
        /// that is flushed and closed afterwards.
        /// </summary>
        protected T Run<T>(Func<ISession, T> action)
        {
            ISession bound = SessionScope.CurrentSession(SessionFactory);
            if (bound != null)
                return action(bound);
            using (ISession session = SessionFactory.OpenSession())
            {
                T result = action(session);
                session.Flush();
                return result;
            }
        }
    }

    public class HibernateTemplate : HibernateAccessor
    {
        public HibernateTemplate()
        {
        }

        public HibernateTemplate(ISessionFactory sessionFactory)
        {
            SessionFactory = sessionFactory;
        }

        public object Execute(HibernateDelegate action)
        {
            return Run(delegate(ISession session) { return action(session); });
        }

        /// <summary>The entity or its proxy, which loads it on first use while the session is open.</summary>
        public object Load(Type entityType, object id)
        {
            return Run(delegate(ISession session) { return session.Load(entityType, id); });
        }

        public IList LoadAll(Type entityType)
        {
            return Run(delegate(ISession session) { return session.CreateCriteria(entityType).List(); });
        }

        public object Save(object entity)
        {
            return Run(delegate(ISession session) { return session.Save(entity); });
        }

        public void Update(object entity)
        {
            Run(delegate(ISession session) { session.Update(entity); return true; });
        }

        public void Delete(object entity)
        {
            Run(delegate(ISession session) { session.Delete(entity); return true; });
        }

        public void Evict(object entity)
        {
            Run(delegate(ISession session) { session.Evict(entity); return true; });
        }

        public void Flush()
        {
            Run(delegate(ISession session) { session.Flush(); return true; });
        }
    }
}
