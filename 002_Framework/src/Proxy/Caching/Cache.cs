using System;
using System.Collections;

using Spring.Caching;

using Framework.Proxy.Context;

namespace Framework.Proxy.Caching
{
    /// <summary>
    /// Thin wrapper that forwards every call to a named Spring cache; holds no state of its own.
    /// </summary>
    public class Cache : ICache
    {
        private Spring.Caching.ICache SpringCache;
        /// <summary>
        /// 从Spring上下文中获取Cache配置
        /// </summary>
        /// <param name="name">Spring上下文中cache alias</param>
        /// <returns>封装的Cache代理</returns>
        public static ICache GetObject(string name)
        {
            // A fresh wrapper is created per call, but all wrappers for the same name share the
            // one Spring cache object.
            Cache cache = new Cache();
            // The cast throws InvalidCastException when the named object is not a Spring cache, so
            // the null check below only catches a null lookup result.
            cache.SpringCache = (Spring.Caching.ICache)ApplicationContext.GetContext().GetObject(name);
            if (cache.SpringCache == null)
                throw new Exception(String.Format("Object alias '{0}' is not a Spring ICache object.", name));
            return cache;
        }
        /// <summary>
        /// 缓存中对象总数
        /// </summary>
        public int Count 
        { 
            get{return SpringCache.Count;} 
        }
        /// <summary>
        /// 缓存中对象的所有key
        /// </summary>
        public ICollection Keys 
        { 
            get{return SpringCache.Keys;} 
        }
        /// <summary>
        /// 获取key对象的缓存值
        /// </summary>
        /// <param name="key">对象key</param>
        /// <returns>缓存值</returns>
        public object Get(object key)
        {
            return SpringCache.Get(key);
        }
        /// <summary>
        /// 移除key对象的缓存值
        /// </summary>
        /// <param name="key">对象key</param>
        public void Remove(object key)
        {
            SpringCache.Remove(key);
        }
        /// <summary>
        /// 移除多个key对象的缓存值
        /// </summary>
        /// <param name="keys">对象keys集合</param>
        public void RemoveAll(ICollection keys)
        {
            SpringCache.RemoveAll(keys);
        }
        /// <summary>
        /// 移除缓存对象
        /// </summary>
        public void Clear()
        {
            SpringCache.Clear();
        }
        /// <summary>
        /// 将对象存入缓存
        /// </summary>
        /// <param name="key">对象key</param>
        /// <param name="value">缓存值</param>
        public void Insert(object key, object value)
        {
            SpringCache.Insert(key, value);
        }
        /// <summary>
        /// 将对象存入缓存
        /// </summary>
        /// <param name="key">对象key</param>
        /// <param name="value">缓存值</param>
        /// <param name="timeToLive">对象存活时间，超出后对象失效</param>
        public void Insert(object key, object value, TimeSpan timeToLive)
        {
            // After timeToLive passes the entry is treated as expired, so Get can return null for
            // a key just inserted.
            SpringCache.Insert(key, value, timeToLive);
        }
    }
}
