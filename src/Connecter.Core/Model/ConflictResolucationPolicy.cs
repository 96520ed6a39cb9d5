/*
 * Conflict policy: leave unchanged or remove the conflicting repository.
 */
namespace Connecter.Model
{
    public enum ConflictResolucationPolicy
    {
        DontChange,
        RemoveConflictingRepository
    }
}
