/*
 * Declares the TransationType enum of named item operations, plus a non-generic action that pairs
 * a permissions string, an operation kind and target items with an asynchronous ExecuteAsync.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  /// <summary>
  /// None comes first and so is 0, the enum default; the other members count up implicitly, for
  /// example Ungroup is 1 and ExecuteWorkspaceScript is 38, so inserting a member shifts every
  /// later value.
  /// </summary>
  public enum TransationType
  {
    None,
    Ungroup,
    OverwriteHardDependency,
    OpenFileLocationInShotBrowser,
    RevealInThrashcan,
    SwitchToCurrentStateBookmark,
    UpdateSubsetState,
    DeleteSubset,
    Tag,
    Untag,
    RemoveImagePreviewCollection,
    AddGroup,
    AddCollection,
    DeleteGroup,
    DeleteCollection,
    RenameGroup,
    RenameCollection,
    AddCollectionsToGroup,
    RemoveAllCollectionsFromGroup,
    RemoveCollectionsFromGroups,
    RemoveCollectionsFromGroup,
    AddItemsToCollection,
    RemoveItemsFromCollections,
    CheckIn,
    CheckOut,
    GetLatest,
    UndoCheckOut,
    UndoCheckIn,
    UpdateStatuses,
    Review,
    UpdateComment,
    AddComment,
    AddStatusToRevision,
    RevertContentToCheckedInRevision,
    RollbackToVersion,
    NewVariant,
    RemoveFromSourceControl,
    RemoveVariant,
    ExecuteWorkspaceScript
  }

  public interface IItemsAction
  {
    /// <summary>
    /// A plain string, matching the permissions parameter of
    /// IItemsActionExecutionPolicy.CanExecuteActionOn.
    /// </summary>
    string Permissions { get; }

    Connecter.Model.TransationType TransationType { get; }

    IEnumerable<IBaseItem> TargetItems { get; }

    Task ExecuteAsync();
  }
}
