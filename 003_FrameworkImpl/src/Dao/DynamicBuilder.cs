/*
 * Maps a data reader row onto a new instance of a type that has a public parameterless
 * constructor. CreateBuilder matches each column name, ignoring case, to a public instance
 * property once. Build then creates one object from the reader's current row.
 */
using System;
using System.Data;
using System.Reflection;

namespace Framework.Impl.Dao
{
    public class DynamicBuilder
    {
        PropertyInfo[] properties;
        Type returnType;

        private DynamicBuilder()
        {
        }

        public object Build(IDataReader reader)
        {
            object item = Activator.CreateInstance(returnType);
            for (int i = 0; i < properties.Length; i++)
            {
                // Unmatched columns and database nulls are skipped, leaving the property at its
                // default; other values are assigned as read, so their type must fit the property.
                if (properties[i] != null && !reader.IsDBNull(i))
                    properties[i].SetValue(item, reader[i], null);
            }
            return item;
        }

        public static DynamicBuilder CreateBuilder(Type returnType, IDataReader reader)
        {
            DynamicBuilder builder = new DynamicBuilder();
            builder.returnType = returnType;

            builder.properties = new PropertyInfo[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
                builder.properties[i] = returnType.GetProperty(reader.GetName(i),
                    BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
            return builder;
        }
    }
}
