/*
 * Contract for turning objects into bytes and back, typed by generic parameter or by runtime Type.
 * Its Cache is Spring.NET's ICache, not Framework.Proxy.ICache.
 */
using System;
using Spring.Caching;
namespace Framework.IService
{
    public interface ISerializer
    {
        ICache Cache { get; set; }

        byte[] Serialize(object myobject);

        T Deserialize<T>(byte[] bytes);

        object Deserialize(byte[] bytes, Type type);
    }
}
