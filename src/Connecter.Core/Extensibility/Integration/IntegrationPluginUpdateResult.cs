/*
 * Reports the outcome of an integration plugin update as a status plus the VersionInfo involved.
 * NotUpdated is a shared instance with a null Version. Updated and UpdateFailed create a new
 * instance carrying the version, and the two bool properties test the status for callers.
 */
namespace Connecter.Extensibility.Integration
{
	public class IntegrationPluginUpdateResult
	{
		/// <summary>
		/// A single shared object is handed out for every not-updated case; its Version is null,
		/// and both HasFailed and HasUpdatedIntegration are false.
		/// </summary>
		public static IntegrationPluginUpdateResult NotUpdated = new IntegrationPluginUpdateResult(IntegrationPluginUpdateStatus.NotUpdated, null);

		public static IntegrationPluginUpdateResult Updated(VersionInfo versionInfo)
		{
			return new IntegrationPluginUpdateResult(IntegrationPluginUpdateStatus.Updated, versionInfo);
		}

		public static IntegrationPluginUpdateResult UpdateFailed(VersionInfo versionInfo)
		{
			return new IntegrationPluginUpdateResult(IntegrationPluginUpdateStatus.UpdateFailed, versionInfo);
		}

		public VersionInfo Version { get; private set; }
		
		public IntegrationPluginUpdateStatus Status { get; private set; }
		
		public bool HasFailed
		{
			get {
				return Status == IntegrationPluginUpdateStatus.UpdateFailed;
			}
		}

		public bool HasUpdatedIntegration
		{
			get {
				return Status == IntegrationPluginUpdateStatus.Updated;
			}
		}

		public IntegrationPluginUpdateResult(IntegrationPluginUpdateStatus status, VersionInfo version)
		{
			Status = status;
			Version = version;
		}
	}
}
