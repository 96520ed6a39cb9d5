/*
 * Marks a workspace event as coming from a user or the application.
 */
namespace Connecter.Teamwork
{
    public enum WorkspaceEventOriginatorType
    {
        User,
        Application
    }
}
