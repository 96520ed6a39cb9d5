/*
 * Workspace change message, flagged when the change came from this app instance.
 */
namespace Connecter
{
	public interface IWorkspaceChangeNotification
    {
        string Message { get; }

        bool IsChangeFromThisAppInstance { get; }
	}
}
