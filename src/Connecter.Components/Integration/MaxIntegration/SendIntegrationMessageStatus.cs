/*
 * Outcomes of sending an integration message; None is the zero default.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal enum SendIntegrationMessageStatus
	{
		None,
		Failed,
		Successful,
		ServiceUnavailable
	}
}
