/*
 * Sender availability states; MaxAvailable is the zero value, so an unset field reads available.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal enum MaxIntegrationMessageSenderStatus
	{
		MaxAvailable,
		NaxNotAvailable,
		Disabled
	}
}
