/*
 * Represents a file filter made of lowercase extensions, file names and folder names, and keeps a
 * serialized form of them in FilterString. Callers cannot change an instance directly: each public
 * static operation clones its input, changes the copy through private helpers that lowercase and
 * de-duplicate, and rebuilds FilterString. FromString parses the semicolon-separated format that
 * RebuildFilterString writes. Equality and hashing rest on FilterString alone, so the order of
 * entries matters. The extension class lets the operations be chained as instance calls.
 */
using System;
using System.Collections.Generic;
using System.Text;

using sybelio;


namespace sybelio.IO
{
  public class FilesFilter : ValueObject<FilesFilter>
  {
    /// <summary>
    /// Returns the stored list typed as IEnumerable; its entries are lowercase and in insertion
    /// order.
    /// </summary>
    public IEnumerable<string> Extensions
    {
      get
      {
        return mExtensions;
      }
    }

    public IEnumerable<string> Files
    {
      get
      {
        return mFiles;
      }
    }

    public IEnumerable<string> Folders
    {
      get
      {
        return mFolders;
      }
    }

    /// <summary>
    /// Recomputed by RebuildFilterString; the public operations call it whenever they change the
    /// lists.
    /// </summary>
    public string FilterString
    {
      get;
      private set;
    }

    //
    //
    //

    private List<string> mExtensions;

    private List<string> mFiles;

    private List<string> mFolders;

    //
    //
    //

    public FilesFilter()
    {
      // Each list starts empty. Clone relies on this, keeping the fresh empty list for any part it
      // does not copy.
      mExtensions = new List<string>();

      mFiles = new List<string>();

      mFolders = new List<string>();

      this.FilterString = string.Empty;
    }

    //
    //
    //

    public bool ContainsFile(string fileName)
    {
      // An exact name match is checked first. The argument is lowercased because the stored names
      // are lowercase.
      if (mFiles.Contains(fileName.ToLower()))
      {
        return true;
      }

      bool result = false;
      if (mExtensions.Count > 0)
      {
        // Path.GetExtension keeps the dot, e.g. "Report.TXT" gives ".TXT", which lowercases to the
        // stored ".txt".
        string fileExtension = System.IO.Path.GetExtension(fileName);
        result = mExtensions.Contains(fileExtension.ToLower());
      }

      return result;
    }

    public bool ContainsFolder(string folderName)
    {
      return mFolders.Contains(folderName.ToLower());
    }

    private void RebuildFilterString()
    {
      // Writes extensions as "*ext;", files as "name;" and folders as "name\;", in that order. For
      // example, [".txt"], ["a.log"] and ["bin"] give "*.txt;a.log;bin\;".
      StringBuilder sb = new StringBuilder();

      for (int i = 0; i < mExtensions.Count; i++)
      {
        sb.Append("*")
          .Append(mExtensions[i])
          .Append(";");
      }

      for (int i = 0; i < mFiles.Count; i++)
      {
        sb.Append(mFiles[i])
          .Append(";");
      }

      for (int i = 0; i < mFolders.Count; i++)
      {
        sb.Append(mFolders[i])
          .Append("\\;");
      }

      this.FilterString = sb.ToString();
    }

    /// <summary>
    /// Copies the selected lists into new List objects, so the clone never shares a list with the
    /// source. A part that is unselected or empty keeps the empty list from the constructor.
    /// Passing false for a part drops it, as RemoveFilesFromFilter does for files.
    /// </summary>
    private FilesFilter Clone(bool ext = true, bool files = true, bool folders = true)
    {
      FilesFilter clone = new FilesFilter();

      // Extensions
      if (ext == true && mExtensions.Count > 0)
      {
        clone.mExtensions = new List<string>(this.mExtensions);
      }

      // Files
      if (files == true && mFiles.Count > 0)
      {
        clone.mFiles = new List<string>(this.mFiles);
      }

      // Folders
      if (folders == true && mFolders.Count > 0)
      {
        clone.mFolders = new List<string>(this.mFolders);
      }

      // The string is rebuilt because the clone may hold fewer parts than the source.
      clone.RebuildFilterString();

      return clone;
    }

    /// <summary>
    /// Lowercases before the duplicate check, so ".TXT" and ".txt" count once. Returns whether the
    /// list changed, which the single-item operations use to decide on a rebuild.
    /// </summary>
    private bool AddExtensionToFilter(string extension)
    {
      string ext = extension.ToLower();

      bool added = (mExtensions.Contains(ext) == false);
      if (added)
      {
        mExtensions.Add(ext);
      }
      
      return added;
    }

    private bool AddFileToFilter(string fileName)
    {
      string name = fileName.ToLower();

      bool added = (mFiles.Contains(name) == false);
      if (added)
      {
        mFiles.Add(name);
      }

      return added;
    }

    private bool AddFolderToFilter(string folderName)
    {
      string folder = folderName.ToLower();

      bool added = (mFolders.Contains(folder) == false);
      if (added)
      {
        mFolders.Add(folder);
      }

      return added;
    }

    private bool RemoveExtensionFromFilter(string extension)
    {
      string ext = extension.ToLower();
      // List.Remove drops only the first match and returns false when there is none, so callers
      // skip the rebuild.
      return mExtensions.Remove(ext);
    }

    private bool RemoveFileFromFilter(string fileName)
    {
      string file = fileName.ToLower();
      return mFiles.Remove(file);
    }

    private bool RemoveFolderFromFilter(string folderName)
    {
      string folder = folderName.ToLower();
      return mFolders.Remove(folder);
    }

    //
    //
    //

    public static FilesFilter AddExtensionToFilter(FilesFilter filter, string extension)
    {
      // Clone already rebuilds FilterString, so another rebuild is needed only when the extension
      // was really added.
      FilesFilter clone = filter.Clone();

      bool added = clone.AddExtensionToFilter(extension);
      if (added)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }

    /// <summary>
    /// Rebuilds once after the loop, and only if at least one extension was new; duplicates in the
    /// input are added once.
    /// </summary>
    public static FilesFilter AddExtensionsToFilter(FilesFilter filter, IEnumerable<string> extensions)
    {
      FilesFilter clone = filter.Clone();

      bool rebuild = false;
      foreach (string extension in extensions)
      {
        if (clone.AddExtensionToFilter(extension))
        {
          rebuild = true;
        }
      }

      if (rebuild)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }

    public static FilesFilter RemoveExtensionFromFilter(FilesFilter filter, string extension)
    {
      FilesFilter clone = filter.Clone();

      bool removed = clone.RemoveExtensionFromFilter(extension);
      if (removed)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }

    public static FilesFilter RemoveExtensionsFromFilter(FilesFilter filter, IEnumerable<string> extensions)
    {
      FilesFilter clone = filter.Clone();

      bool rebuild = false;
      foreach (string extension in extensions)
      {
        if (clone.RemoveExtensionFromFilter(extension))
        {
          rebuild = true;
        }
      }

      if (rebuild)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }

    public static FilesFilter AddFileToFilter(FilesFilter filter, string fileName)
    {
      FilesFilter clone = filter.Clone();

      bool added = clone.AddFileToFilter(fileName);
      if (added)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }

    public static FilesFilter AddFilesToFilter(FilesFilter filter, IEnumerable<string> fileNames)
    {
      FilesFilter clone = filter.Clone();

      foreach (string fileName in fileNames)
      {
        // Return values are ignored here; the unconditional rebuild below covers any change.
        clone.AddFileToFilter(fileName);
      }

      // In any case
      clone.RebuildFilterString();

      return clone;
    }

    public static FilesFilter RemoveFileFromFilter(FilesFilter filter, string fileName)
    {
      FilesFilter clone = filter.Clone();

      bool removed = clone.RemoveFileFromFilter(fileName);
      if (removed)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }

    /// <summary>
    /// Keeps extensions and folders and drops every file name.
    /// </summary>
    public static FilesFilter RemoveFilesFromFilter(FilesFilter filter)
    {
      return filter.Clone(true, false, true);
    }
    
    public static FilesFilter AddFolderToFilter(FilesFilter filter, string folderName)
    {
      FilesFilter clone = filter.Clone();

      bool added = clone.AddFolderToFilter(folderName);
      if (added)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }

    public static FilesFilter AddFoldersToFilter(FilesFilter filter, IEnumerable<string> folderNames)
    {
      FilesFilter clone = filter.Clone();

      foreach (string folderName in folderNames)
      {
        clone.AddFolderToFilter(folderName);
      }

      // In any case
      clone.RebuildFilterString();

      return clone;
    }

    public static FilesFilter RemoveFolderFromFilter(FilesFilter filter, string folderName)
    {
      FilesFilter clone = filter.Clone();

      bool removed = clone.RemoveFolderFromFilter(folderName);
      if (removed)
      {
        clone.RebuildFilterString();
      }

      return clone;
    }
    
    /// <summary>
    /// Starts from a copy of first and appends the entries of other that are not already present,
    /// so first's entries come first. The entries of other are already lowercase, so duplicates are
    /// found exactly.
    /// </summary>
    public static FilesFilter Combine(FilesFilter first, FilesFilter other)
    {
      FilesFilter filter = first.Clone();

      for (int i = 0; i < other.mExtensions.Count; i++)
      {
        filter.AddExtensionToFilter(other.mExtensions[i]);
      }
      for (int i = 0; i < other.mFiles.Count; i++)
      {
        filter.AddFileToFilter(other.mFiles[i]);
      }
      for (int i = 0; i < other.mFolders.Count; i++)
      {
        filter.AddFolderToFilter(other.mFolders[i]);
      }

      filter.RebuildFilterString();

      return filter;
    }

    /// <summary>
    /// Reads the format RebuildFilterString writes. For example, "*.TXT; a.log; bin\" gives the
    /// extension ".txt", the file "a.log" and the folder "bin" if FileUtils.IsValidFileName accepts
    /// them; rejected entries are dropped silently.
    /// </summary>
    public static FilesFilter FromString(string filterStr)
    {
      FilesFilter filter = new FilesFilter();

      // Empty or null is ok - we return an empty filter
      if (string.IsNullOrEmpty(filterStr))
      {
        return filter;
      }

      // Pieces are trimmed, so spaces around semicolons are allowed. A trailing ";" leaves an
      // empty last piece, which is checked like a file name.
      string[] splits = filterStr.Split(';');
      foreach (string fltr in splits)
      {
        string cleanFilter = fltr.Trim();

        // Filter for extension?
        if (cleanFilter.StartsWith("*."))
        {
          // Only the asterisk is stripped, keeping the dot so the stored form matches the output
          // of Path.GetExtension.
          string extensionName = cleanFilter.TrimStart('*');

          if (FileUtils.IsValidFileName(extensionName))
          {
            filter.AddExtensionToFilter(extensionName);
          }
        }
        // Filtering for folders
        else if (cleanFilter.EndsWith(@"\"))
        {
          // TrimEnd removes all trailing backslashes, so a name ending in several of them is
          // reduced to the bare name.
          string folderName = cleanFilter.TrimEnd('\\');

          if (FileUtils.IsValidFileName(folderName))
          {
            filter.AddFolderToFilter(folderName);
          }
        }
        // Filtering for file?
        else
        {
          if (FileUtils.IsValidFileName(cleanFilter))
          {
            filter.AddFileToFilter(cleanFilter);
          }
        }
      }

      filter.RebuildFilterString();
      return filter;
    }

    /// <summary>
    /// Null or empty is valid, matching the empty filter FromString returns, and checking stops at
    /// the first bad entry. Extensions are checked only for invalid file-name characters, while
    /// folders and files must pass IsValidFileName.
    /// </summary>
    public static bool IsValidString(string filterStr)
    {
      if (string.IsNullOrEmpty(filterStr))
      {
        return true;
      }

      bool isValid = true;

      string[] splits = filterStr.Split(';');
      foreach (string fltr in splits)
      {
        string cleanFilter = fltr.Trim();

        if (cleanFilter.IsWhitespaceOnly())
        {
          continue;
        }

        if (cleanFilter.StartsWith("*."))
        {
          if (FileUtils.DoesContainInvalidFileNameChar(cleanFilter.TrimStart('*')))
          {
            isValid = false;
            break;
          }
        }
        else if (cleanFilter.EndsWith(@"\"))
        {
          if (FileUtils.IsValidFileName(cleanFilter.TrimEnd('\\')) == false)
          {
            isValid = false;
            break;
          }
        }
        else
        {
          if (FileUtils.IsValidFileName(cleanFilter) == false)
          {
            isValid = false;
            break;
          }
        }
      }

      return isValid;
    }

    /// <summary>
    /// An extension must be non-blank, start with a dot and contain no invalid file-name character:
    /// ".txt" passes, "txt" fails.
    /// </summary>
    public static bool IsValidExtension(string extension)
    {
      if (extension.IsNullOrWhiteSpace())
      {
        return false;
      }

      // Must start with "."
      if (extension.StartsWith(".") == false)
      {
        return false;
      }

      if (FileUtils.DoesContainInvalidFileNameChar(extension))
      {
        return false;
      }

      return true;
    }

    public static bool IsValidFileName(string fileName)
    {
      return FileUtils.IsValidFileName(fileName);
    }

    /// <summary>
    /// Folder names are held to the same rule as file names.
    /// </summary>
    public static bool IsValidFolderName(string folderName)
    {
      return FileUtils.IsValidFileName(folderName);
    }

    /// <summary>
    /// Compares the serialized strings ordinally, so filters with the same entries in a different
    /// order are not equal. For example, ".txt" then ".log" gives "*.txt;*.log;", while the reverse
    /// gives "*.log;*.txt;".
    /// </summary>
    protected override bool EqualsCore(FilesFilter other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return string.Equals(this.FilterString, other.FilterString);
    }

    protected override int GetHashCodeCore()
    {
      // Hashes the same string that equality compares, so equal filters always share a code.
      return this.FilterString.GetHashCode();
    }
  }


  /// <summary>
  /// Lets callers chain operations as instance calls, e.g.
  /// filter.AddExtensionToFilter(".txt").AddFolderToFilter("bin"). Each call forwards to the static
  /// method and returns a new filter.
  /// </summary>
  public static class FilesFilterExtensions
  {
    public static FilesFilter AddExtensionToFilter(this FilesFilter filter, string extension)
    {
      return FilesFilter.AddExtensionToFilter(filter, extension);
    }

    public static FilesFilter AddFileToFilter(this FilesFilter filter, string fileName)
    {
      return FilesFilter.AddFileToFilter(filter, fileName);
    }

    public static FilesFilter AddFilesToFilter(this FilesFilter filter, IEnumerable<string> fileNames)
    {
      return FilesFilter.AddFilesToFilter(filter, fileNames);
    }

    public static FilesFilter RemoveFilesFromFilter(this FilesFilter filter)
    {
      return FilesFilter.RemoveFilesFromFilter(filter);
    }

    public static FilesFilter AddFolderToFilter(this FilesFilter filter, string folderName)
    {
      return FilesFilter.AddFolderToFilter(filter, folderName);
    }

    public static FilesFilter AddFoldersToFilter(this FilesFilter filter, IEnumerable<string> folderNames)
    {
      return FilesFilter.AddFoldersToFilter(filter, folderNames);
    }

    public static FilesFilter Combine(this FilesFilter first, FilesFilter other)
    {
      return FilesFilter.Combine(first, other);
    }
  }
}
