// Stand-in for Spring.NET's Spring.Data.NHibernate.Support.SessionScope: one session bound to the thread.
using System.Collections.Generic;
using NHibernate;

namespace Spring.Data.NHibernate.Support
{
    /// <summary>
    /// While open on a thread, the templates of the same session factory run on its one session.
    /// The session flushes only when asked (Flush), so Close does not write what was changed to
    /// shape a result.
    /// </summary>
    public class SessionScope
    {
        [System.ThreadStatic]
        private static Dictionary<ISessionFactory, ISession> sessions;

        public SessionScope(ISessionFactory sessionFactory)
        {
            SessionFactory = sessionFactory;
        }

        public ISessionFactory SessionFactory { get; private set; }

        public bool IsOpen
        {
            get { return CurrentSession(SessionFactory) != null; }
        }

        public void Open()
        {
            if (IsOpen)
                return;
            if (sessions == null)
                sessions = new Dictionary<ISessionFactory, ISession>();
            ISession session = SessionFactory.OpenSession();
            session.FlushMode = FlushMode.Manual;
            sessions[SessionFactory] = session;
        }

        public void Close()
        {
            ISession session = CurrentSession(SessionFactory);
            if (session == null)
                return;
            sessions.Remove(SessionFactory);
            session.Close();
        }

        internal static ISession CurrentSession(ISessionFactory sessionFactory)
        {
            ISession session;
            if (sessions == null || sessionFactory == null || !sessions.TryGetValue(sessionFactory, out session))
                return null;
            return session;
        }
    }
}
