/*
 * Holds a major.minor.build version with value equality and ordering. Strings are split on dots;
 * missing parts default to zero and parts after the third are ignored. Ordering compares Major,
 * then Minor, then Build.
 */
using System;

namespace Connecter
{
	public class VersionInfo : IEquatable<VersionInfo>
	{
		public static bool
			TryCreateFromString(string versionText, out VersionInfo version)
		{
			version = null;

			var versionCreated = false;

			if (versionText.IsNotNullOrEmpty())
			{
				var elements = versionText.Split('.');

				if (elements.Length > 0)
				{
					version = TryCreateFromElements(elements);
					versionCreated = version != null;
				}
			}

			return versionCreated;
		}

		public static VersionInfo FromString(string version)
		{
			// Null or empty input maps to Empty rather than throwing.
			if (version.IsNullOrEmpty())
			{
				return Empty;
			}

			var elements = version.Split('.');

			if (elements.Length == 0)
			{
				throw new ArgumentException(string.Format("Invalid version format {0}", version));
			}

			// Returns null, not an exception, when any of the first three parts fails to parse.
			return TryCreateFromElements(elements);
		}

		private static VersionInfo TryCreateFromElements(string[] elements)
		{
			var major = 0;
			var minor = 0;
			var build = 0;

			if (!int.TryParse(elements[0], out major))
			{
				return null;
			}

			if (elements.Length > 1 && !int.TryParse(elements[1], out minor))
			{
				return null;
			}

			if (elements.Length > 2 && !int.TryParse(elements[2], out build))
			{
				return null;
			}

			return new VersionInfo(major, minor, build);
		}

		public VersionInfo()
		{
		}

		public VersionInfo(int major, int minor) : this(major, minor, 0)
		{
		}

		public VersionInfo(int major, int minor, int build)
		{
			Major = major;
			Minor = minor;
			Build = build;
		}

		public int Major
		{
			get;
			set;
		}

		public int Minor
		{
			get;
			set;
		}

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
			return Major == other.Major && Minor == other.Minor && Build == other.Build;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as VersionInfo);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Folds the three parts with a multiply-and-xor; unchecked lets the multiplication
				// wrap instead of throwing on overflow.
				var result = Major.GetHashCode();
				result = (result * 397) ^ Minor.GetHashCode();
				result = (result * 397) ^ Build.GetHashCode();
				return result;
			}
		}

		public override string ToString()
		{
			// Always prints three parts, so a version parsed from "2" prints as "2.0.0".
			return string.Format("{0}.{1}.{2}", Major, Minor, Build);
		}

		public string ToStringWithoutBuild()
		{
			return string.Format("{0}.{1}", Major, Minor);
		}

		// ==

		public static bool operator == (VersionInfo lhs, VersionInfo rhs)
		{
			if (ReferenceEquals(lhs, null))
			{
				return ReferenceEquals(rhs, null);
			}

			return lhs.Equals(rhs);
		}

		// !=

		public static bool operator != (VersionInfo lhs, VersionInfo rhs)
		{
			return !(lhs == rhs);
		}

		// <

		public static bool operator < (VersionInfo lhs, VersionInfo rhs)
		{
			if (ReferenceEquals(lhs, null))
			{
				return ReferenceEquals(rhs, null);
			}

			// Parts are compared in order and the first difference decides; equal versions give
			// false, so 1.2.3 < 1.2.3 is false and 1.2.3 < 1.3.0 is true.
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

		// >

		public static bool operator > (VersionInfo lhs, VersionInfo rhs)
		{
			// Swaps the operands and reuses the less-than logic.
			return rhs < lhs;
		}

		// <=

		public static bool operator <= (VersionInfo lhs, VersionInfo rhs)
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

			return lhs.Build < rhs.Build || lhs.Build >= rhs.Build;
		}

		// >=

		public static bool operator >= (VersionInfo lhs, VersionInfo rhs)
		{
			return rhs <= lhs;
		}

		/// <summary>
		/// 0.0.0, so a version parsed from "0" equals Empty.
		/// </summary>
		public static readonly VersionInfo Empty = new VersionInfo(0, 0, 0);
	}
}
