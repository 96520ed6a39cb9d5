/*
 * Compression kinds are value objects identified by a name string. The type supplies EqualsCore
 * and GetHashCodeCore to its ValueObject base. CompressionTypes holds the two shared instances,
 * NoCompression and GZip.
 */
using sybelio;
using System;

namespace Connecter.Compression
{
    public sealed class CompressionType : ValueObject<CompressionType>
    {
        public string Name { get; private set; }

        public CompressionType(string name)
        { Name = name; }

        public override string ToString()
        {
            return Name;
        }

        protected override bool EqualsCore(CompressionType other)
        {
            // This is an ordinal, case-sensitive comparison, so "gzip" and "GZip" are different
            // types here, even though the CompressionServices lookup ignores case.
            return string.Equals(Name, other.Name);
        }

        protected override int GetHashCodeCore()
        {
            return Name.GetHashCode();
        }
    }

    public static class CompressionTypes
    {
        public static readonly CompressionType NoCompression
            = new CompressionType("NoCompression");
        public static readonly CompressionType GZip
            = new CompressionType("GZip");
    }
}
