/*
 * Choices when locating and starting a Max proxy; None is the zero default.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal enum LocateAndStartMaxProxyUserChoise
	{
		None,
		Cancelled,
		StopCurrentInstance,
		StartNewInstance
	}
}
