using System;
using System.Runtime.Serialization;

namespace Framework.Domain
{
    /// <summary>
    /// Base class of mapped entities: the identifier and the persistence state that SaveOrUpdate reads.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Contract.Domain")]
    public class Entity
    {
        private EntityState state = new EntityState();

        [DataMember]
        public virtual string Id { get; set; }

        [DataMember]
        public virtual EntityState State
        {
            get { return state; }
            set { state = value; }
        }
    }
}
