/*
 * Declares eleven distinct ushort keys, 1 to 11, for the external files search options, copy and
 * relink choices, window size, window settings and preview visibility.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
  internal static class ExternalFilesSettingsKeys
  {
    public const ushort DirectoriesForSearch = 1;
    public const ushort SearchInSubfolders = 2;
    public const ushort RelinkDiscoveredFiles = 3;
    public const ushort UseFirstFoundPaths = 4;
    public const ushort CopyExternalFilesOptions = 5;
    public const ushort SearchMissingFilesOnly = 6;
    public const ushort ApplyChangesToAllFileInstances = 7;
    public const ushort WindowWidth = 8;
    public const ushort WindowHeight = 9;

    /// <summary>
    /// Keys 10 and 11 follow the window width and height keys, so numbering stays unique.
    /// </summary>
    public const ushort MEFWindowSettings = 10;
    public const ushort ShowPreviews = 11;
  }
}
