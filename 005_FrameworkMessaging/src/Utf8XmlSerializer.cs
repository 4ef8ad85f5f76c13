/*
 * Turns objects into UTF-8 XML bytes and turns bytes back into objects with XmlSerializer. Every
 * serializer lookup in both directions goes through GetSerializer, so once a cache is set, each
 * type's serializer is built once and then shared by Serialize and Deserialize.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Framework.IService;
using Spring.Caching;

namespace Framework.Messaging
{
    /// <summary>
    /// Writes objects with System.Xml.Serialization as UTF-8 XML bytes; when Cache is set, the
    /// XmlSerializer made for each type is kept there under the type.
    /// </summary>
    public class Utf8XmlSerializer : ISerializer
    {
        private ICache cache;
        public ICache Cache
        {
            get { return cache; }
            set { cache = value; }
        }

        public byte[] Serialize(object myobject)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte-order mark, so the bytes begin directly with
                // the XML declaration.
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    // Uses the runtime type, so an object passed through an object or base-class
                    // reference is written as its own type. A null argument fails here with
                    // NullReferenceException.
                    GetSerializer(myobject.GetType()).Serialize(writer, myobject);
                }
                // ToArray runs only after the writer's using block has disposed it, which flushes
                // buffered output into the stream. Read any earlier, the bytes could be
                // incomplete.
                return stream.ToArray();
            }
        }

        public T Deserialize<T>(byte[] bytes)
        {
            return (T)Deserialize(bytes, typeof(T));
        }

        public object Deserialize(byte[] bytes, Type type)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return GetSerializer(type).Deserialize(stream);
            }
        }

        private XmlSerializer GetSerializer(Type type)
        {
            if (cache == null) return new XmlSerializer(type);
            // A null from the cache means a miss. For example, the first Serialize of a Fault
            // builds and inserts its serializer, and later calls for Fault in either direction
            // reuse it.
            XmlSerializer serializer = (XmlSerializer)cache.Get(type);
            if (serializer == null)
            {
                serializer = new XmlSerializer(type);
                cache.Insert(type, serializer);
            }
            return serializer;
        }
    }
}
