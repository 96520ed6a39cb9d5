/*
 * Carries the executable path of a dedicated 3ds Max instance, which MaxIntegrationSettings stores
 * and reads back as JSON.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal class DedicatedMaxInstanceConfiguration
	{
		public string ExeFileFullPath { get; set; }

		public DedicatedMaxInstanceConfiguration()
		{
		}

		public DedicatedMaxInstanceConfiguration(string exeFileFullPath)
		{
			this.ExeFileFullPath = exeFileFullPath;
		}
	}
}
