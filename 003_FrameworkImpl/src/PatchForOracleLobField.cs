/*
 * Defines an abstract Entity that is also an NHibernate IUserType, mapping a string property to a
 * CLOB column. Reads go through NHibernate's StringClob type, while subclasses must supply the
 * write path through NullSafeSet. DeepCopy, Assemble, Disassemble and Replace all return the
 * object they are given, unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using NHibernate.UserTypes;
using NHibernate.SqlTypes;
using System.Data;
using NHibernate;
using NHibernate.Stat;
using System.Reflection.Emit;
using System.Security;
using System.IO.Compression;
using Framework.Domain;
namespace Framework.Impl
{
    /// <summary>
    /// Patch for Oracle nhibernate-clob problem : will cause a ora-30926 error. 
    /// </summary>
    [Serializable]
    [DataContractAttribute(Namespace = "Contract.Domain")]
    public abstract class PatchForOracleLobField : Entity, IUserType
    {
        /// <summary>
        /// Subclasses write the value here. The column type declared in SqlTypes is a plain string.
        /// </summary>
        public abstract void NullSafeSet(System.Data.Common.DbCommand cmd, object value, int index, NHibernate.Engine.ISessionImplementor session);

        #region IUserType 成员

        public bool IsMutable
        {
            get { return true; }
        }

        public Type ReturnedType
        {
            get { return typeof(string); }
        }

        public SqlType[] SqlTypes
        {
            get { return new SqlType[] { NHibernate.NHibernateUtil.String.SqlType }; }
        }

        public new object DeepCopy(object value)
        {
            return value;
        }

        /// <summary>
        /// This compares references, so two different string objects with the same text are
        /// unequal.
        /// </summary>
        public new bool Equals(object x, object y)
        {
            return x == y;
        }

        public new int GetHashCode(object x)
        {
            // This throws NullReferenceException when x is null.
            return x.GetHashCode();
        }

        public object Assemble(object cached, object owner)
        {
            return DeepCopy(cached);
        }

        public object Disassemble(object value)
        {
            return DeepCopy(value);
        }

        public object NullSafeGet(System.Data.Common.DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner)
        {
            // Only names[0] is read, matching the single entry in SqlTypes.
            return NHibernate.NHibernateUtil.StringClob.NullSafeGet(rs, names[0], session);
        }

        public object Replace(object original, object target, object owner)
        {
            return original;
        }

        #endregion
    }
}
