// Stand-in for Spring.NET's Spring.Caching: the cache interface and one in-memory cache whose
// entries expire after their time-to-live.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spring.Caching
{
    public interface ICache
    {
        int Count { get; }

        ICollection Keys { get; }

        object Get(object key);

        void Remove(object key);

        void RemoveAll(ICollection keys);

        void Clear();

        void Insert(object key, object value);

        void Insert(object key, object value, TimeSpan timeToLive);
    }

    /// <summary>In-memory cache; TimeToLive applies to Insert without one, TimeSpan.Zero keeps entries.</summary>
    public class InMemoryCache : ICache
    {
        private readonly Dictionary<object, KeyValuePair<object, DateTime>> items = new Dictionary<object, KeyValuePair<object, DateTime>>();

        public TimeSpan TimeToLive { get; set; }

        public int Count
        {
            get { return Keys.Count; }
        }

        public ICollection Keys
        {
            get
            {
                lock (items)
                {
                    RemoveExpired();
                    return new ArrayList(items.Keys);
                }
            }
        }

        public object Get(object key)
        {
            lock (items)
            {
                KeyValuePair<object, DateTime> entry;
                if (!items.TryGetValue(key, out entry))
                    return null;
                if (entry.Value <= DateTime.UtcNow)
                {
                    items.Remove(key);
                    return null;
                }
                return entry.Key;
            }
        }

        public void Remove(object key)
        {
            lock (items)
                items.Remove(key);
        }

        public void RemoveAll(ICollection keys)
        {
            lock (items)
                foreach (object key in keys)
                    items.Remove(key);
        }

        public void Clear()
        {
            lock (items)
                items.Clear();
        }

        public void Insert(object key, object value)
        {
            Insert(key, value, TimeToLive);
        }

        public void Insert(object key, object value, TimeSpan timeToLive)
        {
            DateTime expires = timeToLive > TimeSpan.Zero ? DateTime.UtcNow + timeToLive : DateTime.MaxValue;
            lock (items)
                items[key] = new KeyValuePair<object, DateTime>(value, expires);
        }

        private void RemoveExpired()
        {
            DateTime now = DateTime.UtcNow;
            List<object> expired = new List<object>();
            foreach (KeyValuePair<object, KeyValuePair<object, DateTime>> item in items)
                if (item.Value.Value <= now)
                    expired.Add(item.Key);
            foreach (object key in expired)
                items.Remove(key);
        }
    }
}
