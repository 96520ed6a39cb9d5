/*
 * Three outcome flags for a version control action: success, failure and cancellation.
 */
namespace Connecter.Model.Items
{
  public interface IVersionControlActionResult
  {
    bool IsSuccessful { get; }

    bool HasFailed { get; }
    
    bool IsCancelled { get; }
  }
}
