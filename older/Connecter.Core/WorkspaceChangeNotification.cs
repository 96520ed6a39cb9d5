/*
 * Carries a message about a workspace change together with a flag that tells whether this
 * application instance made the change. Both values are fixed by the constructor.
 */
namespace Connecter
{
    public class WorkspaceChangeNotification : IWorkspaceChangeNotification
    {
        public string Message { get; private set; }
        public bool IsChangeFromThisAppInstance { get; private set; }

        public WorkspaceChangeNotification(string message, bool isChangeFromThisAppInstance)
        {
            Message = message;
            IsChangeFromThisAppInstance = isChangeFromThisAppInstance;
        }
    }
}
