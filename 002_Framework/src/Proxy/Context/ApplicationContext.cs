/*
 * Wraps the Spring container registered through ContextRegistry behind a process-wide facade that
 * callers reach through GetContext. The first call builds the facade under a lock and stores the
 * registry's context in it. Every later lookup, whether by name, by indexer or by type, goes
 * through SpringContext, which throws if no context was stored. The typed lookups add their own
 * checks, raising an exception when a type matches no object or several, or when a named object
 * comes back null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Spring.Context;
using Spring.Context.Support;

namespace Framework.Proxy.Context
{
    public class ApplicationContext : IApplicationContext
    {
        private static ApplicationContext singletonCtx;
        private static Spring.Context.IApplicationContext _ctx;
        private Spring.Context.IApplicationContext m_springContext;

        private static object syncObj = new object();

        public static IApplicationContext GetContext(params string[] location)
        {
            // Checked without the lock for speed, then again inside it, so that two racing first
            // calls build only one facade.
            if (singletonCtx == null)
            {
                lock (syncObj)
                {
                    if(singletonCtx == null)
                    {
                        ApplicationContext context = new ApplicationContext();
                        // Throws here if the configured container cannot be built; the facade is
                        // stored only once it holds the context, so a later call tries again.
                        context.SpringContext = ContextRegistry.GetContext();
                        singletonCtx = context;
                    }
                }
            }
            return singletonCtx;
        }

        /// <summary>
        /// 返回完整的Contxt
        /// </summary>
        protected Spring.Context.IApplicationContext ctx
        {
            // Fetches the registry context lazily into a static field shared by all instances,
            // separate from the instance's SpringContext.
            get
            {
                if(_ctx == null)
                    _ctx = ContextRegistry.GetContext();
                return _ctx;
            }
        }
        /// <summary>
        /// 已装载的上下文环境
        /// </summary>
        public Spring.Context.IApplicationContext SpringContext
        {
            get
            {
                if(m_springContext == null)
                {
                    throw new Exception("Spring Context is null! \r\nPlease make sure context initialed or Objects were marked 'lazy-init'.");
                }
                return m_springContext;
            }
            set {m_springContext = value;}
        }
        /// <summary>
        /// 上下文名称
        /// </summary>
        public string Name
        {
            get {return SpringContext.Name; }
            set { SpringContext.Name = value; }
        }
        /// <summary>
        /// 使用下标访问的方法从上下文中查找对象
        /// </summary>
        /// <param name="name">Spring已注册对象名称</param>
        /// <returns>对象object</returns>
        public object this[string name]
        {
            // Same lookup as GetObject(name), without a type check.
            get { return SpringContext.GetObject(name); }
        }
        /// <summary>
        /// 从上下文中查找对象 等同于GetObject(string name)
        /// </summary>
        /// <param name="name">Spring已注册对象名称</param>
        /// <returns>对象object</returns>
        public object GetObject(string name)
        {
            return SpringContext.GetObject(name);
        }
        /// <summary>
        /// 从上下文中查找对象，并强制转为类型为T的对象
        /// </summary>
        /// <typeparam name="T">类型T</typeparam>
        /// <returns>对象T</returns>
        public T GetObject<T>()
        {
            var alias = SpringContext.GetObjectsOfType(typeof(T));
            // Requires exactly one object whose type matches T, including implementations of an
            // interface. For example, two registered implementations give a count of 2 and throw,
            // as does none.
            if (alias.Count != 1)
                throw new Exception(String.Format("None or Duplicate objects of '{0}' exists in context!", typeof(T).FullName)
                                        );
            // The dictionary is keyed by object name, so the single key is passed on to the named
            // overload for the type-checked fetch.
            var e = alias.Keys.GetEnumerator();
            e.MoveNext();
            return GetObject<T>((string)e.Current);
        }
        /// <summary>
        /// 从上下文中查找对象，并强制转为类型为T的对象
        /// </summary>
        /// <typeparam name="T">类型T</typeparam>
        /// <param name="name">Spring已注册对象名称</param>
        /// <returns>对象T</returns>
        public T GetObject<T>(string name)
        {
            object obj = SpringContext.GetObject(name, typeof(T));
            // A null result becomes an exception naming the alias and type, so callers never
            // receive null from this method.
            if (obj == null) throw new Exception(String.Format("Object alias '{0}' of type '{1}' can not be found in current context.", name, typeof(T).Name));
            return (T)obj;
        }
        /// <summary>
        /// 查找上下文中所有包含type类型的对象 
        /// 示例：根据报表服务接口的类型查找，则所有实现该接口的类型都符合
        ///       返回一个字典，包含对象alias与对应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IDictionary GetObjectsOfType(Type type)
        {
            return SpringContext.GetObjectsOfType(type);
        }
    }
}
