/*
 * Classifies workspace operation failures: Other is the zero catch-all, and the rest name
 * constraint or privilege violations.
 */
namespace Connecter.Model
{
    public enum WorkspaceOperationError
    {
        Other = 0,
        UniqueViolation = 1,
        ForeignKeyViolation = 2,
        NotNullViolation = 3,
        InsufficientPrivilege = 4
    }
}
