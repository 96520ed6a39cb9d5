/*
 * Holds developer toggles; a newly constructed instance has UseEncryptedScriptFileName set to
 * true.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal class MaxIntegrationDevSettings
	{
		public bool UseEncryptedScriptFileName { get; set; }

		public MaxIntegrationDevSettings()
		{
			this.UseEncryptedScriptFileName = true;
		}
	}
}
