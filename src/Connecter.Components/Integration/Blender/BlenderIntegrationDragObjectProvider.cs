/*
 * Lets Blender files be dragged out of the application and read back as a file list by routing
 * them through a single JSON drop file. On drag, if every item is a blend file, their full paths
 * are serialized into a ConnecterDropFile. That file is written to the fixed drop path from
 * BlenderIntegrationSettings and offered as a one-entry file drop list. On drop, a data object
 * qualifies only when it carries exactly one file with the CTRDROP extension. That file is read
 * back from disk and deserialized to recover the paths. Each drag writes to the same drop path.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Components.Integration.Blender
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof (IDragDropDataObjectProvider))]
  class BlenderIntegrationDragObjectProvider : IDragDropDataObjectProvider
  {
    private readonly IFileSystem mFileSystem;

    [ImportingConstructor]
    public BlenderIntegrationDragObjectProvider(IFileSystem fileSystem)
    {
      mFileSystem = fileSystem;
    }
		
    #region IDragDropDataObjectProvider

    /// <summary>
    /// Two dropped files, or one file with another extension, both give false.
    /// </summary>
    public bool ProvidesServicesFor(DataObject data)
    {
      var fileDropList = data.GetFileDropList();
      return fileDropList.Count == 1 && PathUtil.HasExtension(fileDropList[0],FileExtensions.CTRDROP);
    }

    public bool IsDraggingFiles(DataObject data)
    {
      return true;
    }

    /// <summary>
    /// Data stays null and false is returned when any item is not a blend file; an empty sequence
    /// passes the check and yields a drop file with no paths.
    /// </summary>
    public bool TryCreateDataObject(IEnumerable<IBaseItem> items,
      out DataObject data)
    {
      data = null;

      if (CanDragDropItems(items))
      {
        data = CreateDataObject(items);
      }

      return data != null;
    }

    public bool TryGetFilesDropList(DataObject data,
      out IEnumerable<string> fileFullPaths)
    {
      fileFullPaths = null;
      var fileDropList = data.GetFileDropList();

      // This repeats the ProvidesServicesFor test, so a caller that skipped that check still gets
      // false and a null list for a non-drop file.
      if (fileDropList.Count == 1 && PathUtil.HasExtension(fileDropList[0],FileExtensions.CTRDROP))
      {
        fileFullPaths = GetFilePathsFromDropScript(fileDropList[0]);
      }

      return fileFullPaths != null;
    }
    #endregion

    private bool CanDragDropItems(IEnumerable<IBaseItem> items)
    {
      return !items.Any(i => !i.IsBlendFile());
    }

    private DataObject CreateDataObject(
      IEnumerable<IBaseItem> items)
    {
      var dropFile = GenerateDropFile(items);
      var filePath = BlenderIntegrationSettings.DropFilePath;

      SaveDropFileToFS(filePath,dropFile);

      return CreateDataObjectForDropFile(filePath);
    }

    private void SaveDropFileToFS(FilePath dropFilePath, ConnecterDropFile dropFile)
    {
      mFileSystem.CreateFile(
        dropFilePath,
        JSONSerializer.Instance.SerializeToBytes(dropFile));
    }

    private DataObject CreateDataObjectForDropFile(FilePath dropFile)
    {
      var fileDropList = new StringCollection();
      fileDropList.Add(dropFile.FullPath);

      var dataObject = new DataObject();
      dataObject.SetFileDropList(fileDropList);

      return dataObject;
    }

    private ConnecterDropFile GenerateDropFile(
      IEnumerable<IBaseItem> items)
    {
      return new ConnecterDropFile(items.Select(i => i.FilePath.FullPath).ToArray());
    }

    private IEnumerable<string> GetFilePathsFromDropScript(string fileFullPath)
    {
      var dropFile = JSONSerializer.Instance.DeserializeFromBytes<ConnecterDropFile>(
        mFileSystem.ReadFileBytes(fileFullPath));

      return dropFile.FilePaths;
    }
  }

  /// <summary>
  /// Version is 1 after either constructor, since the path-taking one chains to the parameterless
  /// one.
  /// </summary>
  class ConnecterDropFile
  {
    public int Version { get; set; }

    public string[] FilePaths { get; set; }

    public ConnecterDropFile()
    {
      Version = 1;
    }

    public ConnecterDropFile(string[] filePaths)
      : this()
    {
      FilePaths = filePaths;
    }
  }
}
