/*
 * Runs item actions with or without a result, and keeps a registry of execution policies that can
 * be registered and unregistered in synchronous or asynchronous form.
 */
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IItemsActionExecutionManager
  {
    Task ExecuteActionAsync( IItemsAction action );

    Task<TResult> ExecuteActionAsync<TResult>( IItemsAction<TResult> action );

    void RegisterPolicy( IItemsActionExecutionPolicy policy );

    void UnregisterPolicy( IItemsActionExecutionPolicy policy );

    Task RegisterPolicyAsync( IItemsActionExecutionPolicy policy );

    Task UnregisterPolicyAsync( IItemsActionExecutionPolicy policy );
  }
}
