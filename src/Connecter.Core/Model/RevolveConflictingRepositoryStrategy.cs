/*
 * Chooses how a conflicting repository name is handled; None is the zero default.
 */
namespace Connecter.Model
{
    public enum RevolveConflictingRepositoryStrategy
    {
        None,
        AddSuffixToName,
        OverwriteContent
    }
}
