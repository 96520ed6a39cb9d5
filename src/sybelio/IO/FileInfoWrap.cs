/*
 * Adapts a System.IO.FileInfo to the IFileInfo interface by forwarding each member to one wrapped
 * instance, so code written against IFileInfo can run on real files. Properties read or write the
 * wrapped object directly, with no caching or conversion of their own.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;


namespace sybelio.IO
{
  [Serializable]
  [ComVisible(true)]
  public class FileInfoWrap : IFileInfo
  {
    /// <summary>
    /// Set by either constructor and replaceable through Initialize; every member dereferences it.
    /// </summary>
    private FileInfo mFileInfoInstance = null;

    public FileAttributes Attributes
    {
      get
      {
        return mFileInfoInstance.Attributes;
      }
      set
      {
        mFileInfoInstance.Attributes = value;
      }
    }

    public DateTime CreationTime
    {
      get
      {
        return mFileInfoInstance.CreationTime;
      }
      set
      {
        mFileInfoInstance.CreationTime = value;
      }
    }

    public DateTime CreationTimeUtc
    {
      get
      {
        return mFileInfoInstance.CreationTimeUtc;
      }
      set
      {
        mFileInfoInstance.CreationTimeUtc = value;
      }
    }

    public IDirectoryInfo Directory
    {
      get
      {
        // Builds a fresh DirectoryInfoWrap on each read, so two reads return distinct objects.
        return new DirectoryInfoWrap(mFileInfoInstance.Directory);
      }
    }

    public string DirectoryName
    {
      get
      {
        return mFileInfoInstance.DirectoryName;
      }
    }

    public string Extension
    {
      get
      {
        return mFileInfoInstance.Extension;
      }
    }

    public string FullName
    {
      get
      {
        return mFileInfoInstance.FullName;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return mFileInfoInstance.IsReadOnly;
      }
      set
      {
        mFileInfoInstance.IsReadOnly = value;
      }
    }

    public DateTime LastAccessTime
    {
      get
      {
        return mFileInfoInstance.LastAccessTime;
      }
      set
      {
        mFileInfoInstance.LastAccessTime = value;
      }
    }

    public DateTime LastAccessTimeUtc
    {
      get
      {
        return mFileInfoInstance.LastAccessTimeUtc;
      }
      set
      {
        mFileInfoInstance.LastAccessTimeUtc = value;
      }
    }

    public DateTime LastWriteTime
    {
      get
      {
        return mFileInfoInstance.LastWriteTime;
      }
      set
      {
        mFileInfoInstance.LastWriteTime = value;
      }
    }

    public DateTime LastWriteTimeUtc
    {
      get
      {
        return mFileInfoInstance.LastWriteTimeUtc;
      }
      set
      {
        mFileInfoInstance.LastWriteTimeUtc = value;
      }
    }

    /// <summary>
    /// FileInfo caches file state when it is first read. Length, Exists and the times reflect that
    /// snapshot until Refresh is called, and Length throws FileNotFoundException if the file is
    /// missing.
    /// </summary>
    public long Length
    {
      get
      {
        return mFileInfoInstance.Length;
      }
    }

    public bool Exists
    {
      get
      {
        return mFileInfoInstance.Exists;
      }
    }

    public string Name
    {
      get
      {
        return mFileInfoInstance.Name;
      }
    }

    //
    //
    //

    public FileInfoWrap(FileInfo fileInfo)
    {
      this.Initialize(fileInfo);
    }

    public FileInfoWrap(string fileName)
    {
      this.Initialize(fileName);
    }

    //
    //
    //

    public void Initialize(FileInfo fileInfo)
    {
      mFileInfoInstance = fileInfo;
    }

    /// <summary>
    /// Re-targets this wrapper at another path; the FileInfo constructor does not require the file
    /// to exist.
    /// </summary>
    public void Initialize(string fileName)
    {
      mFileInfoInstance = new FileInfo(fileName);
    }

    public void Refresh()
    {
      // Re-reads the file's state into the wrapped FileInfo, picking up changes made since the
      // last read.
      mFileInfoInstance.Refresh();
    }

    public override string ToString()
    {
      return mFileInfoInstance.ToString();
    }
  }
}
