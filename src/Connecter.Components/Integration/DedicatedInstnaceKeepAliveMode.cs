/*
 * Keep-alive modes, where Disabled is zero and the others follow in order.
 */
namespace Connecter.Components.Integration
{
	internal enum DedicatedInstnaceKeepAliveMode
	{
		Disabled = 0,
		InParallel,
		InSyncWithMessages
	}
}
