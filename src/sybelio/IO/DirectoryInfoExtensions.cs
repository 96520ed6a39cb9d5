/*
 * Tests directory nesting by comparing absolute paths case-insensitively. One pair of methods
 * checks ancestry at any depth by path prefix, and the other checks only the immediate parent. The
 * string overloads wrap the path in a DirectoryInfo and delegate.
 */
using System;
using System.IO;


namespace sybelio.IO
{
  public static class DirectoryInfoExtensions
  {
    public static bool IsSubdirectoryOf(this DirectoryInfo di, string dirPath)
    {
      DirectoryInfo path = new DirectoryInfo(dirPath);
      return di.IsSubdirectoryOf(path);
    }

    public static bool IsSubdirectoryOf(this DirectoryInfo di, DirectoryInfo dirInfo)
    {
      // Prepare the current folder's full name for the comparison
      string fullPath = di.FullName;

      // Ending both paths with a separator keeps prefix matching on whole segments: "C:\FooBar\"
      // does not start with "C:\Foo\".
      if (fullPath[fullPath.Length - 1] != Path.DirectorySeparatorChar)
      {
        fullPath += Path.DirectorySeparatorChar;
      }

      // Prepare the input folder's full name for the comparison
      string directoryPath = dirInfo.FullName;

      // Equal paths also match, so a directory counts as its own subdirectory.
      if (directoryPath[directoryPath.Length - 1] != Path.DirectorySeparatorChar)
      {
        directoryPath += Path.DirectorySeparatorChar;
      }

      // Compare the full names
      return fullPath.StartsWith(directoryPath, StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsDirectSubdirectoryOf(this DirectoryInfo di, string dirPath)
    {
      DirectoryInfo path = new DirectoryInfo(dirPath);
      return di.IsDirectSubdirectoryOf(path);
    }
    
    public static bool IsDirectSubdirectoryOf(this DirectoryInfo di, DirectoryInfo dirInfo)
    {
      bool isDirectChild = false;
      
      DirectoryInfo diParent = di.Parent;
      // A root directory has no parent, so it is never reported as a direct child.
      if (diParent != null)
      {
         isDirectChild = diParent.FullName.Equals(dirInfo.FullName, StringComparison.OrdinalIgnoreCase);
      }
      
      return isDirectChild;
    }
  }
}
