/*
 * Represents a three-part version number (major, minor, build) that can be parsed from dotted
 * text, compared field by field and used as a hash key. TryCreateFromString and FromString both
 * split text on dots and pass the pieces to CreateFromElements, which parses up to three integers
 * and sets any missing ones to zero. TryCreateFromString turns parse errors into a false result,
 * while FromString lets them reach the caller. Equality, hashing and the ordering operators look
 * only at the three numbers, in the order major, minor, build.
 */
using System;

namespace Connecter
{
    /// <summary>
    /// Describes a version, usually affiliated with module.
    /// </summary>
    public class VersionInfo : IEquatable<VersionInfo>
    {
        /// <summary>
        /// Gets an empty version (0.0.0).
        /// </summary>
        public static readonly VersionInfo Empty = new VersionInfo(0, 0, 0);

        /// <summary>
        /// Tries to create a version from string representation. Return instance if succeeds.
        /// This method does not throw any exceptions.
        /// </summary>
        public static bool TryCreateFromString(string versionText, out VersionInfo version)
        {
            version = null;
            bool success = false;
            // Null or empty text yields false with version left null, unlike FromString, which
            // returns Empty for the same input.
            if (!StringUtil.IsNullOrEmpty(versionText))
            {
                string[] elements = versionText.Split(new[] { '.' });

                if (elements.Length > 0)
                {
                    // A non-numeric or empty segment, as in "1.a" or "1..2", makes int.Parse throw
                    // FormatException, and a segment beyond int range throws OverflowException;
                    // both become a false result.
                    try
                    {
                        version = CreateFromElements(elements);
                        success = true;
                    }
                    catch (FormatException)
                    {
                        version = null;
                    }
                    catch (OverflowException)
                    {
                        version = null;
                    }
                }
            }

            return success;
        }

        public static VersionInfo FromString(string version)
        {
            if (StringUtil.IsNullOrEmpty(version))
            {
                // Empty text maps to 0.0.0 rather than failing; any parse exception from
                // CreateFromElements below reaches the caller.
                return Empty;
            }

            string[] elements = version.Split(new[] { '.' });
            if (elements.Length == 0)
            {
                throw new ArgumentException(string.Format("Invalid version format {0}", version));
            }

            return CreateFromElements(elements);
        }

        private static VersionInfo CreateFromElements(string[] elements)
        {
            int major = int.Parse(elements[0]);

            int minor = 0;
            int build = 0;

            if (elements.Length > 1)
            {
                minor = int.Parse(elements[1]);
            }

            if (elements.Length > 2)
            {
                build = int.Parse(elements[2]);
            }

            return new VersionInfo(major, minor, build);
        }

        /// <summary>
        /// Leaves all three numbers at zero, the same value as Empty.
        /// </summary>
        public VersionInfo()
        {
        }

        public VersionInfo(int major, int minor)
            : this(major, minor, 0)
        {
        }

        public VersionInfo(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// Major version.
        /// </summary>
        public int Major
        {
            get;
            set;
        }

        /// <summary>
        /// Minor (or feature) version.
        /// </summary>
        public int Minor
        {
            get; 
            set;
        }

        /// <summary>
        /// Build version.
        /// </summary>
        public int Build
        {
            get; 
            set;
        }

        public bool Equals(VersionInfo other)
        {
            if (other == null)
            {
                return false;
            }

            return 
                Major == other.Major && 
                Minor == other.Minor && 
                Build == other.Build;
        }

        /// <summary>
        /// The as cast turns any object that is not a VersionInfo into null, which the typed Equals
        /// treats as unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as VersionInfo);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap instead of throwing in a checked build; since
            // an int hashes to itself, 1.2.3 gives (1*397)^2 = 399, then (399*397)^3 = 158403^3 =
            // 158400.
            unchecked
            {
                int hashCode = Major.GetHashCode();

                hashCode = (hashCode * 397) ^ Minor.GetHashCode();
                hashCode = (hashCode * 397) ^ Build.GetHashCode();

                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Build);
        }

        public static bool operator ==(VersionInfo lhs, VersionInfo rhs)
        {
            // A null left side is handled here without calling Equals on it; a non-null left side
            // delegates to Equals, which reports false for a null right side.
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(VersionInfo lhs, VersionInfo rhs)
        {
            return !(lhs == rhs);
        }

        public static bool operator <(VersionInfo lhs, VersionInfo rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            // Compares major first and only on a tie moves to minor and then build, so 1.9.9 <
            // 2.0.0 and 2.1.0 < 2.1.3.
            if (lhs.Major > rhs.Major)
            {
                return false;
            }

            if (lhs.Major < rhs.Major)
            {
                return true;
            }

            if (lhs.Minor > rhs.Minor)
            {
                return false;
            }

            if (lhs.Minor < rhs.Minor)
            {
                return true;
            }

            if (lhs.Build > rhs.Build)
            {
                return false;
            }

            if (lhs.Build < rhs.Build)
            {
                return true;
            }

            return false;
        }

        public static bool operator >(VersionInfo lhs, VersionInfo rhs)
        {
            // Greater-than is less-than with the operands swapped; >= below does the same with <=.
            return rhs < lhs;
        }

        public static bool operator <=(VersionInfo lhs, VersionInfo rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            if (lhs.Major > rhs.Major)
            {
                return false;
            }

            if (lhs.Major < rhs.Major)
            {
                return true;
            }

            if (lhs.Minor > rhs.Minor)
            {
                return false;
            }

            if (lhs.Minor < rhs.Minor)
            {
                return true;
            }

            if (lhs.Build > rhs.Build)
            {
                return false;
            }

            if (lhs.Build < rhs.Build)
            {
                return true;
            }

            // Same field-by-field walk as operator <, differing only here: equal versions count as
            // less-than-or-equal.
            return true;
        }

        public static bool operator >=(VersionInfo lhs, VersionInfo rhs)
        {
            return rhs <= lhs;
        }
    }
}
