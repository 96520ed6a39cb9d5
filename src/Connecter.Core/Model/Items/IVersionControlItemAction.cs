/*
 * A dated version control action of one type on one item, exposing a file size and a
 * FileSizeCalculated event.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Model.Items
{
  public interface IVersionControlItemAction : IActionWithExecutionStatusBase, IContainCreatedAt
  {
    VersionControlActionType Type { get; }

    IBaseItem Item { get; }

    long FileSize { get; }

    event EventHandler FileSizeCalculated;
  }
}
