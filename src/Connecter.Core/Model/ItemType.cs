/*
 * Defines an abstract item type described by identity, display names, icon settings and file
 * extensions, plus a state class holding one type's extensions as an immutable set. Equality and
 * hashing come from the ValueObject base and depend only on TypeID. Two instances with the same
 * TypeID are therefore equal even if their names or extensions differ. GetState produces the state
 * object.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Connecter.IO;
using sybelio;

namespace Connecter.Model
{
    public abstract class ItemType : ValueObject<ItemType>
    {
        public abstract System.Guid Guid { get; }
        public abstract ItemTypeID TypeID { get; }
        public abstract string TypeName { get; }
        public abstract string IconID { get; }
        public abstract string DisplayName { get; }
        public abstract string DisplayNamePlural { get; }
        public abstract bool CanBeDeactivated { get; }
        public abstract bool IsActive { get; }
        public abstract IEnumerable<FileExtension> AllExtensions { get; }
        public abstract IEnumerable<FileExtension> CustomExtensions { get; }
        public abstract IEnumerable<FileExtension> DefaultExtensions { get; }
        public abstract Connecter.IconConfiguration IconConfiguration { get; }

        public abstract bool ContainsExtension(Connecter.IO.FileExtension extention);
        public abstract bool SupportsPreviews(Connecter.IO.FileExtension extention);

        public abstract ItemTypeState GetState();

        protected override bool EqualsCore(ItemType other)
        {
            return TypeID == other.TypeID;
        }

        protected override int GetHashCodeCore()
        {
            return TypeID.GetHashCode();
        }
    }

    public class ItemTypeState
    {
        public ItemType ItemType { get; private set; }
        public ImmutableHashSet<Connecter.IO.FileExtension> AllExtensions { get; private set; }

        public ItemTypeState(ItemType itemType, ImmutableHashSet<Connecter.IO.FileExtension> allExtensions)
        {
            this.ItemType = itemType;
            this.AllExtensions = allExtensions;
        }

        /// <summary>
        /// Answers from the set captured when this state was built, not from the item type's
        /// current extensions.
        /// </summary>
        public bool ContainsExtension(Connecter.IO.FileExtension extension)
        {
            return this.AllExtensions.Contains(extension);
        }
    }
}
