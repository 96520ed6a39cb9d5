/*
 * Manages dynamic subsets: loads them, creates one from the current application state, and
 * deletes, renames, reorders, re-sources or activates an existing one.
 */
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IDynamicSubsetsManager
  {
    Task LoadDynamicSubsetsAsync();
    
    Task<CreateDynamicSubsetFromCurrentStateResult> CreateFromCurrentStateAsync();

    Task DeleteSubsetAsync( IDynamicSubset dynamicSubset );

    /// <summary>
    /// Returns a status rather than a bare Task, so callers have to check for
    /// InvalidApplicationState.
    /// </summary>
    Task<CreateUpdateDynamicSubsetFromCurrentStateStatus> UpdateSubsetSourceAsync( IDynamicSubset dynamicSubset );

    Task RenameSubsetAsync( IDynamicSubset dynamicSubset, string name );

    Task ChangeDynamicSubsetIndexPriorityAsync( IDynamicSubset dynamicSubset, int index );

    Task<bool> ActivateSubsetAsync( IDynamicSubset dynamicSubset );
  }
}
