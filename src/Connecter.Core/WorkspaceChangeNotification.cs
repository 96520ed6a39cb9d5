/*
 * Records a workspace change as a message plus a flag telling whether this running app instance
 * made it, both set at construction.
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
