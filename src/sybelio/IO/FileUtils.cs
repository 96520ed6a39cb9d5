using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using sybelio.Diagnostics;

namespace sybelio.IO
{
  public static class FileUtils
  {
    /// <summary>
    /// Returns fileName if no file of that name is in the folder, else the first free
    /// "NAME (#).EXT" name.
    /// </summary>
    public static string GenerateUniqueFileName(string directoryFullPath, string fileName)
    {
      string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
      string extension = Path.GetExtension(fileName);

      string uniqueName = fileName;
      int i = 0;
      while (File.Exists(Path.Combine(directoryFullPath, uniqueName)))
      {
        uniqueName = string.Format("{0} ({1}){2}", nameWithoutExtension, ++i, extension);
      }

      return uniqueName;
    }

    /// <summary>
    /// MD5 of the file's content, Base64 encoded.
    /// </summary>
    public static string GenerateMD5Hash(string fileFullPath)
    {
      return Convert.ToBase64String(ComputeMD5(fileFullPath));
    }

    /// <summary>
    /// MD5 of the file's content as lower case hex digits.
    /// </summary>
    public static string GenerateMD5HashHex(string fileFullPath)
    {
      return string.Concat(ComputeMD5(fileFullPath).Select(b => b.ToString("x2")));
    }

    private static byte[] ComputeMD5(string fileFullPath)
    {
      using (var md5 = MD5.Create())
      using (var stream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        return md5.ComputeHash(stream);
      }
    }

    public static bool DeleteFile(string fullPath)
    {
      return DeleteFile(fullPath, File.Delete);
    }

    /// <summary>
    /// Same retry rule as DirectoryUtils.DeleteDirectory: up to three attempts, only IOException
    /// is retried, other exceptions reach the caller.
    /// </summary>
    public static bool DeleteFile(string fullPath, Action<string> deleteAction)
    {
      bool deleted = false;

      ushort attempts = 0;
      do
      {
        try
        {
          deleteAction(fullPath);

          deleted = true;
        }
        catch (IOException e)
        {
          Log.Warn(string.Format("io exception while trying to delete file: {0} - {1}", fullPath, e.Message));

          if (++attempts < 3)
          {
            Thread.Sleep(50);
          }
        }
      }
      while (deleted == false && attempts < 3);

      return deleted;
    }

    public static bool EqualFileNames(string fileNameA, string fileNameB)
    {
      return string.Equals(fileNameA, fileNameB, StringComparison.OrdinalIgnoreCase);
    }

    public static bool DoesContainInvalidFileNameChar(this string fileName)
    {
      return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
    }

    public static bool IsValidFileName(string fileName)
    {
      return !string.IsNullOrWhiteSpace(fileName) && !DoesContainInvalidFileNameChar(fileName);
    }

    private static readonly string[] sSISuffixes = { "B", "KB", "MB", "GB", "TB", "PB" };
    private static readonly string[] sShortSuffixes = { "B", "K", "M", "G", "T", "P" };
    private static readonly string[] sFullSuffixes = { "Bytes", "Kilobytes", "Megabytes", "Gigabytes", "Terabytes", "Petabytes" };

    /// <summary>
    /// The size in the largest unit it reaches, with at most one decimal, e.g. "0 B", "1.5 MB".
    /// </summary>
    public static string GetSizeReadable(this long size, SuffixMode mode = SuffixMode.SI)
    {
      string[] suffixes = mode == SuffixMode.Short ? sShortSuffixes : mode == SuffixMode.Full ? sFullSuffixes : sSISuffixes;
      double step = mode == SuffixMode.Decimal ? 1000 : 1024;

      double value = Math.Abs((double)size);
      int unit = 0;
      while (value >= step && unit < suffixes.Length - 1)
      {
        value /= step;
        ++unit;
      }

      return string.Format("{0}{1:0.#} {2}", size < 0 ? "-" : "", value, suffixes[unit]);
    }
  }
}
