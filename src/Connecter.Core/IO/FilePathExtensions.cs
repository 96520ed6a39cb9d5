/*
 * Reports whether a sequence of file paths all share a single directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.IO
{
    public static class FilePathExtensions
    {
        public static bool AreAllFilePathsFromSameDirectory(this IEnumerable<FilePath> filePaths)
        {
            // Distinct compares directories by their encoded path, so an empty sequence counts
            // zero and gives false.
            return filePaths.Select(f => f.DirectoryPath).Distinct().Count() == 1;
        }
    }
}
