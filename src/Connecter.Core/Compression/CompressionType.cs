/*
 * Wraps a compression name in a value object whose equality and hash overrides both use only that
 * name.
 */
using sybelio;

namespace Connecter.Compression
{
    public sealed class CompressionType : ValueObject<CompressionType>
    {
        public string Name { get; private set; }

        public CompressionType(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }

        protected override bool EqualsCore(CompressionType other)
        {
            // Ordinal, case-sensitive comparison, so "gzip" and "GZip" are different types.
            return string.Equals(Name, other.Name);
        }

        protected override int GetHashCodeCore()
        {
            return Name.GetHashCode();
        }
    }
}
