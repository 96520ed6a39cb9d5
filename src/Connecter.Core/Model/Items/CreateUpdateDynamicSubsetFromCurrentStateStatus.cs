/*
 * Result of creating or updating a dynamic subset: Successful (0) or InvalidApplicationState (1).
 */
namespace Connecter.Model.Items
{
  public enum CreateUpdateDynamicSubsetFromCurrentStateStatus
  {
    Successful = 0,
    InvalidApplicationState
  }
}
