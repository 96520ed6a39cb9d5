/*
 * Read-only view of a camera controller: its display label and whether it is active.
 */
namespace Connecter.Model {
  public interface ICameraControllerInfo {
    string DisplayName { get; }

    bool IsActive { get; }
  }
}
