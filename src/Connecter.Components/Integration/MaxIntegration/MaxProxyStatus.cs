/*
 * Proxy lifecycle states; Running is the zero value, so an unset field reads Running.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal enum MaxProxyStatus
	{
		Running,
		Starting,
		Restarting,
		Errored
	}
}
