using System;
using System.IO;

namespace sybelio.IO
{
  [Serializable]
  public class DirectoryInfoWrap : IDirectoryInfo
  {
    private readonly DirectoryInfo mDirectoryInfoInstance;

    public FileAttributes Attributes
    {
      get
      {
        return mDirectoryInfoInstance.Attributes;
      }
    }

    public DateTime CreationTime
    {
      get
      {
        return mDirectoryInfoInstance.CreationTime;
      }
    }

    public DateTime LastWriteTime
    {
      get
      {
        return mDirectoryInfoInstance.LastWriteTime;
      }
    }

    public string FullName
    {
      get
      {
        return mDirectoryInfoInstance.FullName;
      }
    }

    public string Name
    {
      get
      {
        return mDirectoryInfoInstance.Name;
      }
    }

    public bool Exists
    {
      get
      {
        return mDirectoryInfoInstance.Exists;
      }
    }

    public DirectoryInfoWrap(DirectoryInfo directoryInfo)
    {
      mDirectoryInfoInstance = directoryInfo;
    }

    public DirectoryInfoWrap(string fullPath)
    {
      mDirectoryInfoInstance = new DirectoryInfo(fullPath);
    }

    public override string ToString()
    {
      return mDirectoryInfoInstance.ToString();
    }
  }
}
