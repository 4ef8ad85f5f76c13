/*
 * Contract for a named object container. Objects are fetched by name through the indexer or
 * GetObject, by name with a type, by type alone, or all of one type as a dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Framework.Proxy
{
    public interface IApplicationContext
    {
        String Name { get; set; }

        object this[String name] { get; }

        object GetObject(string name);

        T GetObject<T>(string name);

        T GetObject<T>();

        IDictionary GetObjectsOfType(Type type);
    }
}
