/*
 * Holds one local entity and its matched web object. Either side may be empty until the pair
 * collection fills it.
 */
namespace Connecter.Model.WebProducts.DC.Utility
{
    internal class Pair<TEntity, TWebObject>
    {
        /// <summary>
        /// These presence checks decide whether a pair is entity-only, web-only or matched.
        /// </summary>
        public bool HasEntity { get { return this.Entity != null; } }

        public bool HasWebObject { get { return this.WebObject != null; } }

        public TEntity Entity { get; set; }

        public TWebObject WebObject { get; set; }

        public Pair()
        {
        }

        public Pair(TEntity entity)
        {
            this.Entity = entity;
        }

        public Pair(TWebObject webObject)
        {
            this.WebObject = webObject;
        }
    }
}
