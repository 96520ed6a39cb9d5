/*
 * Composite dictionary key of a web ID and a name, where names compare ordinally without regard to
 * case.
 */
namespace Connecter.Model.WebProducts.DC.Utility
{
    using System;

    internal class Key
    {
        public readonly long ID;

        public readonly string Name;

        public Key(long id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public bool Equals(Key obj)
        {
            return this.ID == obj.ID && string.Compare(this.Name, obj.Name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override bool Equals(object obj)
        {
            return Equals((Key)obj);
        }

        public override int GetHashCode()
        {
            // Lower-casing the name keeps the hash consistent with the case-insensitive Equals, so
            // (5,"Shoes") and (5,"SHOES") land in the same bucket.
            return this.ID.GetHashCode() ^ this.Name.ToLower().GetHashCode();
        }
    }
}
