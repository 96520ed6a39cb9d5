namespace Connecter.ViewModels.ManageExternalFiles
{
  /// <summary>
  /// Availability of an external file's directory.
  /// </summary>
  internal enum ExternalFileDirectoryStatus
  {
    Present,
    NotAccessible,
    Stripped,
    Missing,
  }
}
