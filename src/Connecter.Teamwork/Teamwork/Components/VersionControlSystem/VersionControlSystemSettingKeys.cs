/*
 * Numeric setting keys for the version control settings section.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class VersionControlSystemSettingKeys
	{
		public const ushort StorageProviderName = 2;
	}
}
