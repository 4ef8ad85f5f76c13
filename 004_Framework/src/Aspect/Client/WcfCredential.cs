/*
 * Adds session and client-address headers to outgoing WCF messages as an interceptor on calls to a
 * method named BeforeSendRequest, whose first argument it treats as the message. Other intercepted
 * calls only write an end-of-request trace entry. Each path finishes by calling Proceed, so
 * headers are added before the target method runs. The static length field and sycObj lock
 * together cache the ASP.NET application path length for all instances.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Security.Principal;
using System.ServiceModel.Channels;
using AopAlliance.Intercept;
using Framework.Integration.WCF;
using Spring.Caching;
using Spring.Aop.Framework;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Web;

namespace Aspect.Client
{
    /// <summary>
    /// WCF 委托方法拦截
    /// </summary>
    public class WcfCredential : IMethodInterceptor
    {
        /// <summary>
        /// 实现IMethodInterceptor接口，在方法调用前后进行拦截
        /// </summary>
        /// <param name="mi">方法调用变量</param>
        /// <returns>方法调用返回值</returns>
        public object Invoke(IMethodInvocation mi)
        {
            // Only the method name is compared, so any intercepted method with this name takes
            // this path.
            if ((mi.Method.Name == "BeforeSendRequest"))
            {
                Message message = (Message)mi.Arguments[0];
                string userSessionId = "session";
                string ip = null;
                if (HttpContext.Current != null)
                {
                    if (HttpContext.Current.Session != null)
                    {

                    }

                    if ((message.Headers.Action.IndexOf("GetUserSession") > 0) && (HttpContext.Current.Request != null))
                    {
                        // The forwarded-for header, when present, takes precedence over the direct
                        // connection address and is sent unchanged.
                        ip = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] ?? HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                    }

                    if (HttpContext.Current.Trace.IsEnabled)
                    {
                        // Dropping the default namespace prefix turns the example action into
                        // "IService/GetUserSession" in the trace.
                        HttpContext.Current.Trace.Write("WCF Invoke", "Begin Request: " + message.Headers.Action.Replace("http://tempuri.org/", string.Empty));
                    }
                }
                else if (Cache != null)
                {

                }

                // mustUnderstand is false, so a service that does not read these headers still
                // accepts the message.
                message.Headers.Add(MessageHeader.CreateHeader("SessionId", "Aspect", userSessionId, false, null));
                if (ip != null)
                    message.Headers.Add(MessageHeader.CreateHeader("IPAddress", "Aspect", ip, false, null));
            }
            else
            {
                if (HttpContext.Current != null && HttpContext.Current.Trace.IsEnabled)
                {
                    HttpContext.Current.Trace.Write("WCF Invoke", "End Request");
                }
            }
            // The underlying call's return value is passed back unchanged.
            return mi.Proceed();
        }

        static int length = 0;
        /// <summary>
        /// 应用程序根路径文件目录长度
        /// </summary>
        private static int APP_ROOT_LENGTH
        {
            get
            {
                // Zero means not yet measured, so the first request with an HttpContext stores the
                // path length.
                if ((length == 0) && HttpContext.Current != null)
                {
                    lock (sycObj)
                    {
                        length = HttpContext.Current.Request.ApplicationPath.Length;
                    }
                }
                return length;
            }
        }

        /// <summary>
        /// 线程同步锁对象
        /// </summary>
        static object sycObj = new object();

        /// <summary>
        /// 缓存
        /// </summary>
        public ICache Cache
        {
            get { return cache; }
            set { cache = value; }
        }

        ICache cache;
    }
}
