/*
 * Two-state verdict on running an action on an item; CanExecute is 0, the enum default.
 */
namespace Connecter.Model.Items
{
  public enum CanExecutionActionOnItemStatus
  {
    CanExecute = 0,
    CannotExecute = 1
  }
}
