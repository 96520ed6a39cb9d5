/*
 * Queue of workspace change notifications, with an IsSupported flag.
 */
namespace Connecter
{
	public interface IWorkspaceNotificationsQueue : ICommonNotificationsQueue<IWorkspaceChangeNotification>
	{
		bool IsSupported { get; }
	}
}
