/*
 * Type of IUpdateManager.Initialize and CurrentState, with four values, NoUpdateAvailable first.
 */
namespace Connecter
{
	public enum UpdateState
	{
		NoUpdateAvailable,

		UpdateReadyToInstall,

		FailedToCheckForUpdate,

		UpdateFailedToDownload
	}
}
