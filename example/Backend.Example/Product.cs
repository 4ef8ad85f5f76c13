using Framework.Domain;

namespace Backend.Example
{
    /// <summary>A mapped entity (Product.hbm.xml): members are virtual so NHibernate can proxy it.</summary>
    public class Product : Entity
    {
        public virtual string Name { get; set; }

        public virtual decimal Price { get; set; }
    }
}
