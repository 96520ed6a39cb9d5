using sybelio.IO;

using Connecter.IO;


namespace Connecter.Model.Items.ItemActions
{
  /// <summary>
  ///   PURPOSE:
  /// 
  ///   Helper class to encapsulate code that needs to happen for both copying and moving items.
  /// </summary>
	public static class CopyMoveFilesHelper
	{
    #region Public Methods

	  /// <summary>
	  /// Tries "NAME (1)", "NAME (2)" and so on until no file exists. For example, with "a.max" and
	  /// "a (1).max" present, it returns "a (2).max". The path is returned unchanged if it is free.
	  /// Only existence at the time of the call is checked.
	  /// </summary>
	  public static FilePath GetNextAvailableFilePath(IFileSystem fileSystem, FilePath filePath)
    {
      FilePath nextFilePath = filePath;

      int i = 0;
      string nameWithoutExtensions = nextFilePath.FileName.NameWithoutExtension;
      while (fileSystem.FileExists(nextFilePath.FullPath))
      {
        // Change the file's name until it doesn't exist.
        // The default pattern is "NAME (#)"
        string newName = string.Format("{0} ({1})", nameWithoutExtensions, ++i);
        nextFilePath = nextFilePath.ChangeNameOnly(newName);
      }

      return nextFilePath;
    }

    #endregion
  }
}
