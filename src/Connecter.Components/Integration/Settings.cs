/*
 * Flags sent with studio preview requests: ignore missing external-file warnings and ignore
 * missing plugins; both are false unless set.
 */
namespace Connecter.Components.Integration
{
	public class Settings
	{
		public Settings()
		{ }

		public Settings(bool ignoreMissingExternalFilesWarnings, bool ignoreMissingPlugins)
		{
			IgnoreMissingExternalFilesWarnings = ignoreMissingExternalFilesWarnings;
			IgnoreMissingPlugins = ignoreMissingPlugins;
		}

		public bool IgnoreMissingExternalFilesWarnings { get; set; }

		public bool IgnoreMissingPlugins { get; set; }
	}
}
