/*
 * Result flags for success, failure and cancellation, as three separate booleans.
 */
namespace Connecter
{
    public interface ICommonResult
    {
        bool IsSuccessful { get; }
        bool HasFailed { get; }
        bool IsCancelled { get; }
    }
}
