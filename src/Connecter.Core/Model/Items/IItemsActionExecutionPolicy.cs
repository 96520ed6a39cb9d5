/*
 * An on/off policy that judges, per item and permissions string, whether an action may run.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
  public interface IItemsActionExecutionPolicy
  {
    bool IsActive { get; }

    CanExecutionActionOnItemResult CanExecuteActionOn( IBaseItem item, string permissions );
  }
}
