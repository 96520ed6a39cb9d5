/*
 * Holds the read-only list of repositories a color change acts on; the action branches on whether
 * it holds exactly one.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
  internal class ChangeColorOfRepositoriesMenuActionParams
  {
    public IReadOnlyList<IRepository> Repositories { get; private set; }

    public ChangeColorOfRepositoriesMenuActionParams(IReadOnlyList<IRepository> repositories)
    {
      Repositories = repositories;
    }
  }
}
