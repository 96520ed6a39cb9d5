/*
 * Result-returning counterpart of IItemsAction; it does not derive from it, so the execution
 * manager has a separate overload for it.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IItemsAction<TResult>
  {
    string Permissions { get; }

    Connecter.Model.TransationType TransationType { get; }

    IEnumerable<IBaseItem> TargetItems { get; }

    Task<TResult> ExecuteAsync();
  }
}
