
/*
 * Parameters for TwoPhaseCopyFilesTransferAction, adding nothing to the base import/export
 * parameters it passes on.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class TwoPhaseCopyFilesTransferActionParams : ImportExportTransferActionParams
  {
    public TwoPhaseCopyFilesTransferActionParams(FileSystemItems fsItems, ImportFilesToTeamWorkspace importFilesFunc)
      : base(fsItems, importFilesFunc)
    { }
  }
}
