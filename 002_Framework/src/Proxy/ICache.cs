/*
 * Key-value cache contract with a count and key listing, single, batch and full removal, and
 * inserts with or without a time-to-live.
 */
using System.Collections;
using System;
namespace Framework.Proxy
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
}
