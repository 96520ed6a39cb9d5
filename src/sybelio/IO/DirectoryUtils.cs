/*
 * Wraps directory creation, deletion and type checks, turning the failures it handles into a false
 * result. Deletion retries a limited number of times on IOException. CreateDirectory with
 * overwrite runs a recursive delete first and gives up if that delete fails.
 */
using System;
using System.IO;
using System.Threading;

using sybelio.Diagnostics;


namespace sybelio.IO
{
  public static class DirectoryUtils
  {
    public static bool CreateDirectory(string fullPath, bool overwrite)
    {
      // Delete before?
      if (overwrite && Directory.Exists(fullPath))
      {
        if (DeleteDirectory(fullPath, true) == false)
        {
          return false;
        }
      }

      // Create
      try
      {
        // Creating a directory that already exists succeeds, so without overwrite any existing
        // contents stay.
        Directory.CreateDirectory(fullPath);
      }
      catch (Exception e)
      {
        Log.Error(string.Format("exception occurred while trying to create the directory: {0} - {1} ", fullPath, e.Message));
        return false;
      }

      return true;
    }

    public static bool DeleteDirectory(string fullPath, bool recursive)
    {
      bool deleted = false;

      ushort attempts = 0;
      // At most three attempts are made, and the 20 ms sleep also follows the last failure.
      // DirectoryNotFoundException derives from IOException, so a missing directory is retried too
      // and ends in false; other exception types propagate.
      do
      {
        try
        {
          Directory.Delete(fullPath, recursive);
          deleted = true;
        }
        catch (IOException e)
        {
          // Convert to a warning
          Log.Warn(string.Format("io exception while trying to delete directory: {0} - {1}", fullPath, e.Message));

          // This can occur while backup service (and other apps) are accessing the files...
          ++attempts;
          Thread.Sleep(20);
        }

      }
      while (deleted == false && attempts < 3);

      return deleted;
    }

    public static bool DeleteDirectory(string fullPath, Action<string> deleteAction)
    {
      bool deleted = false;

      ushort attempts = 0;
      do
      {
        try
        {
          // The caller's delegate does the deleting. Only an IOException from it is retried, and
          // the 50 ms pause runs only between attempts.
          deleteAction(fullPath);

          deleted = true;
        }
        catch (IOException e)
        {
          // Convert to a warning
          Log.Warn(string.Format("io exception while trying to delete directory: {0} - {1}", fullPath, e.Message));

          // This should never happen, but in case... let's sleep a little
          if (++attempts < 3)
          {
            Thread.Sleep(50);
          }
        }

      }
      while (deleted == false && attempts < 3);

      return deleted;
    }

    public static bool IsDirectory(string fullPath)
    {
      bool isDirectory = false;

      try
      {
        FileAttributes attributes = File.GetAttributes(fullPath);
        isDirectory = (attributes & FileAttributes.Directory) == FileAttributes.Directory;
      }
      catch (Exception e)
      {
        // A path that does not exist is reported as not a directory; any other failure is rethrown
        // to the caller.
        if (e is FileNotFoundException || e is DirectoryNotFoundException)
        {
          // Its alright!
        }
        else
        {
          throw;
        }
      }

      return isDirectory;
    }

    public static bool EqualPaths(string pathA, string pathB, bool extensive = false)
    {
      string a;
      string b = null;

      if (extensive)
      {
        // Resolving to full paths lets relative and dotted forms compare equal, e.g. "C:\a\..\b"
        // and "c:\B". Trailing separators still make paths differ.
        a = Path.GetFullPath(pathA);
        b = Path.GetFullPath(pathB);
      }
      else
      {
        a = pathA;
        b = pathB;
      }

      return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
  }
}
