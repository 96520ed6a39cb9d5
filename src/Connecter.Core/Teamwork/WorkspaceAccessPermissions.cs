/*
 * Workspace access levels: read-write, read-only or custom.
 */
namespace Connecter.Teamwork
{
    public enum WorkspaceAccessPermissions
    {
        ReadWrite,
        ReadOnly,
        Custom
    }
}
