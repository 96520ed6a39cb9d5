/*
 * Two-valued outcome of an action: Successful or Failed.
 */
namespace Connecter
{
    public enum ActionResultStatus
    {
        Successful,
        Failed
    }
}
