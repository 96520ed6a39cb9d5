/*
 * Corrective action for a database: none (0) or deleting the database (1).
 */
namespace Connecter
{
    public enum DabaseCorrectiveActionType
    {
        None = 0,
        DeleteDatabase = 1
    }
}
