/*
 * Treats null or any version equal to 0.0.0 (compared by value) as empty.
 */
namespace Connecter
{
	public static class VersionInfoExtensions
	{
		public static bool IsNullOfEmpty(this VersionInfo versionInfo)
		{
			return versionInfo == null || versionInfo == VersionInfo.Empty;
		}

		public static bool IsNotNullOfEmpty(this VersionInfo versionInfo)
		{
			return !IsNullOfEmpty(versionInfo);
		}
	}
}
