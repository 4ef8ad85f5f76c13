// Stand-in for Spring.NET's Spring.Data.NHibernate.Generic: the generic HibernateTemplate.
using System.Collections.Generic;
using NHibernate;

namespace Spring.Data.NHibernate.Generic
{
    /// <summary>
    /// Generic template calls, each run through the base class's Run, so they use the thread's open
    /// SessionScope session when there is one.
    /// </summary>
    public delegate T HibernateDelegate<T>(ISession session);

    public delegate IList<T> FindHibernateDelegate<T>(ISession session);

    public class HibernateTemplate : Spring.Data.NHibernate.HibernateTemplate
    {
        public HibernateTemplate()
        {
        }

        public HibernateTemplate(ISessionFactory sessionFactory) : base(sessionFactory)
        {
        }

        public T Execute<T>(HibernateDelegate<T> action)
        {
            return Run(delegate(ISession session) { return action(session); });
        }

        public IList<T> ExecuteFind<T>(FindHibernateDelegate<T> action)
        {
            return Run(delegate(ISession session) { return action(session); });
        }

        public T Load<T>(object id)
        {
            return Run(delegate(ISession session) { return session.Load<T>(id); });
        }

        public IList<T> LoadAll<T>()
        {
            return Run(delegate(ISession session) { return session.CreateCriteria(typeof(T)).List<T>(); });
        }
    }
}
