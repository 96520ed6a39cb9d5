/*
 * Describes a dynamic subset whose items come from one repository directory.
 */
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
  public class DirectoryDynamicSubsetSource : IDynamicSubsetSource
  {
    public DynamicSubsetType Type { get { return DynamicSubsetType.Directory; } }
    public DirectoryPath DirectoryPath { get; private set; }

    public DirectoryDynamicSubsetSource(DirectoryPath directoryPath)
    {
      DirectoryPath = directoryPath;
    }

    /// <summary>
    /// Matches only in normal items mode with a repository selected whose DirectoryPath equals this
    /// one; with no repository selected it is false.
    /// </summary>
    public bool IsMatchingCurrentState(ICurrentStateService currentStateService)
    {
      return
        currentStateService.ItemsMode == ItemsSupplyMode.Normal &&
        currentStateService.SelectedRepository != null &&
        currentStateService.SelectedRepository.DirectoryPath == DirectoryPath;
    }
  }
}
