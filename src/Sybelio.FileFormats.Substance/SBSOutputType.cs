/*
 * Represents an output type of a Substance file as a name-bearing value whose equality, hashing
 * and operators all compare the name with ordinal, case-insensitive rules. The static instances
 * give the known names, while the public constructor lets any other name read from a file become a
 * value of its own.
 */
using System;

namespace Sybelio.FileFormats.Substance
{

    /// <summary>
    /// Possible output types of .SBS files
    /// </summary>
    public class SBSOutputType : IEquatable<SBSOutputType>
    {

        /// <summary>
        /// Gets the name of the output type as used by Substance files.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The name is stored unchanged, so ToString returns it with its original casing even
        /// though comparisons ignore case.
        /// </summary>
        public SBSOutputType(string name)
        {
            this.Name = name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;

            // The as-cast yields null for objects of any other type, so such comparisons return
            // false instead of throwing.
            SBSOutputType oft = obj as SBSOutputType;
            if (oft == null) return false;
            return this.EqualsCore(oft);
        }

        public bool Equals(SBSOutputType other)
        {
            if (other == null) return false;
            return object.ReferenceEquals(this, other) || this.EqualsCore(other);
        }

        public override int GetHashCode()
        {
            // The hash uses the same case-insensitive ordinal rule as EqualsCore, so "Normal" and
            // "normal" hash alike, as equal keys must in a dictionary or set.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
        }

        public static bool operator ==(SBSOutputType lhs, SBSOutputType rhs)
        {
            // Two null operands are equal, and a null left side equals only null; otherwise Equals
            // handles a null right side by returning false.
            if (object.ReferenceEquals(lhs, null)) return object.ReferenceEquals(rhs, null);
            else return lhs.Equals(rhs);
        }

        public static bool operator !=(SBSOutputType lhs, SBSOutputType rhs)
        {
            return !(lhs == rhs);
        }

        private bool EqualsCore(SBSOutputType other)
        {
            // For example, "BaseColor" and "basecolor" compare equal here.
            return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Since equality is by name, new SBSOutputType("DIFFUSE") == Diffuse is true although the
        /// two are distinct objects.
        /// </summary>
        public static readonly SBSOutputType Unknown = new SBSOutputType("unknown");
        public static readonly SBSOutputType Diffuse = new SBSOutputType("diffuse");
        public static readonly SBSOutputType BaseColor = new SBSOutputType("basecolor");
        public static readonly SBSOutputType Specular = new SBSOutputType("specular");
        public static readonly SBSOutputType Normal = new SBSOutputType("normal");
        public static readonly SBSOutputType NormalFlake = new SBSOutputType("normalflake");
        public static readonly SBSOutputType Bump = new SBSOutputType("bump");
        public static readonly SBSOutputType Displacement = new SBSOutputType("displacement");
        public static readonly SBSOutputType Height = new SBSOutputType("height");
        public static readonly SBSOutputType HeightScale = new SBSOutputType("heightscale");
        public static readonly SBSOutputType Opacity = new SBSOutputType("opacity");
        public static readonly SBSOutputType Glossiness = new SBSOutputType("glossiness");
        public static readonly SBSOutputType Roughness = new SBSOutputType("roughness");
        public static readonly SBSOutputType Metallic = new SBSOutputType("metallic");
        public static readonly SBSOutputType AmbientOcclusion = new SBSOutputType("ambientocclusion");
        public static readonly SBSOutputType ColorCoat = new SBSOutputType("colorcoat");
        public static readonly SBSOutputType ColorFlake = new SBSOutputType("colorflake");
        public static readonly SBSOutputType ColorIridescence1 = new SBSOutputType("coloriridescence1");
        public static readonly SBSOutputType ColorIridescence2 = new SBSOutputType("coloriridescence2");

    }

}
