/*
 * Successful is zero, so a default value reads as success.
 */
namespace Connecter.Model
{
    public enum LoadFamilyInProjectStatus
    {
        Successful = 0,
        failed = 1,
        SessionNotAvailable = 2,
    }
}
