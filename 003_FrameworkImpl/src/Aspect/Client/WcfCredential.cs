/*
 * A Spring AOP method interceptor whose Invoke passes each call straight to its target through
 * Proceed. It also holds an injectable cache and a lazily read length of the application path.
 */
using System.Web;
using AopAlliance.Intercept;
using Spring.Caching;

namespace Aspect.Client
{
    public class WcfCredential : IMethodInterceptor
    {
        private static int length = 0;
        private static int APP_ROOT_LENGTH
        {
            get
            {
                // The length is read once, under the lock, from the current request's
                // ApplicationPath; for example, "/app" gives 4. With no HttpContext it stays 0,
                // and later reads try again.
                if (length == 0 && HttpContext.Current != null)
                {
                    lock (sycObj)
                        length = HttpContext.Current.Request.ApplicationPath.Length;
                }
                return length;
            }
        }

        #region IAdvice 成员
        private ICache cache;
        public ICache Cache
        {
            get { return cache; }
            set { cache = value;}
        }
               
        #endregion

        #region IMethodInterceptor 成员

        public object Invoke(IMethodInvocation mi)
        {
            return mi.Proceed();
        }

        private static object sycObj = new object();
        #endregion
    }
}
