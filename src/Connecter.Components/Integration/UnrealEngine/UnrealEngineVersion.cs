/*
 * Engine version value object combining a version number and a release type; two instances are
 * equal only when both match.
 */
using System;
using sybelio;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class UnrealEngineVersion : ValueObject<UnrealEngineVersion>
	{
		public VersionInfo Version { get; private set; }

		public UnrealEngineReleaseType ReleaseType { get; private set; }

		public UnrealEngineVersion(VersionInfo version, UnrealEngineReleaseType releaseType)
		{
			Version = version;
			ReleaseType = releaseType;
		}

		/// <summary>
		/// The display form drops the build part; both forms append " EA" only for early access.
		/// </summary>
		public string ToDisplayString()
		{
			return $"{Version.ToStringWithoutBuild()}{GetReleaseTypeString()}";
		}

		public override string ToString()
		{
			return $"{Version.ToString()}{GetReleaseTypeString()}";
		}

		private string GetReleaseTypeString()
		{
			if (ReleaseType != UnrealEngineReleaseType.EarlyAccess)
			{
				return string.Empty;
			}

			return " EA";
		}

		protected override bool EqualsCore(UnrealEngineVersion other)
		{
			return ReleaseType == other.ReleaseType && Version == other.Version;
		}

		protected override int GetHashCodeCore()
		{
			unchecked
			{
				int hashCode = Version.GetHashCode();
				// Multiplying by 397 mixes the version hash before the release type is folded in,
				// so equal pairs hash alike.
				hashCode = (hashCode * 397) ^ (int)ReleaseType;
				return hashCode;
			}
		}
	}
}
