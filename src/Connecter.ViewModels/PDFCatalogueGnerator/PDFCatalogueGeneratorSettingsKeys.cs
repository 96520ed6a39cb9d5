namespace Connecter.ViewModels.PDFCatalogueGnerator
{
  /// <summary>
  /// Specifies the keys for the various parts of the tool settings.
  /// </summary>
  internal static class PDFCatalogueGeneratorSettingsKeys
  {
    /// <summary>
    /// Numeric keys for the PDF catalogue options.
    /// </summary>
    public const ushort ShowFileNames = 1;
    public const ushort ReplaceFileNamesWithNumbers = 2;
    public const ushort ExportSelectedFilesOnly = 3;
    public const ushort ShowCatalogueName = 4;
  }
}
