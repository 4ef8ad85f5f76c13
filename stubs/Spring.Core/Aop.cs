// Stand-in for Spring.NET's AOP: the AopAlliance interception interfaces and a proxy factory that runs
// the interceptors around every call of a target's interfaces.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace AopAlliance.Intercept
{
    public interface IMethodInvocation
    {
        MethodInfo Method { get; }

        object[] Arguments { get; }

        object Proceed();
    }

    public interface IMethodInterceptor
    {
        object Invoke(IMethodInvocation invocation);
    }
}

namespace Spring.Aop.Framework
{
    using AopAlliance.Intercept;

    public class ProxyFactory
    {
        private readonly object target;
        private readonly List<IMethodInterceptor> interceptors = new List<IMethodInterceptor>();

        public ProxyFactory(object target)
        {
            this.target = target;
        }

        public void AddAdvice(IMethodInterceptor interceptor)
        {
            interceptors.Add(interceptor);
        }

        /// <summary>A proxy castable to every interface of the target.</summary>
        public object GetProxy()
        {
            Type[] types = target.GetType().GetInterfaces();
            if (types.Length == 0)
                throw new InvalidOperationException("The target implements no interface.");
            return new InterceptingProxy(types[0], target, interceptors.ToArray()).GetTransparentProxy();
        }

        private class InterceptingProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly object target;
            private readonly IMethodInterceptor[] interceptors;

            public InterceptingProxy(Type type, object target, IMethodInterceptor[] interceptors)
                : base(type)
            {
                this.target = target;
                this.interceptors = interceptors;
            }

            public string TypeName
            {
                get { return target.GetType().FullName; }
                set { }
            }

            /// <summary>
            /// Accepts any type the target is an instance of, its own class included; a Spring.NET
            /// interface proxy can be cast only to the interfaces it implements.
            /// </summary>
            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(target);
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                Invocation invocation = new Invocation((MethodInfo)call.MethodBase, call.Args, target, interceptors);
                try
                {
                    object result = invocation.Proceed();
                    return new ReturnMessage(result, invocation.Arguments, invocation.Arguments.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex, call);
                }
            }
        }

        private class Invocation : IMethodInvocation
        {
            private readonly object target;
            private readonly IMethodInterceptor[] interceptors;
            private int next;

            public Invocation(MethodInfo method, object[] arguments, object target, IMethodInterceptor[] interceptors)
            {
                Method = method;
                Arguments = arguments;
                this.target = target;
                this.interceptors = interceptors;
            }

            public MethodInfo Method { get; private set; }

            public object[] Arguments { get; private set; }

            public object Proceed()
            {
                if (next < interceptors.Length)
                    return interceptors[next++].Invoke(this);
                return Method.Invoke(target, Arguments);
            }
        }
    }
}
