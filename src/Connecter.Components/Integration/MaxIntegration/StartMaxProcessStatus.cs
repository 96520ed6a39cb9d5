/*
 * Outcomes of starting the Max process; None is the zero default.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal enum StartMaxProcessStatus
	{
		None,
		Success,
		UnexpectedError,
		MaxExecutableNotFound,
		InstallationsNotAvailable
	}
}
