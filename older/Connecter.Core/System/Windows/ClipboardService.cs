/*
 * Reads and writes file lists on the Windows clipboard the way Explorer does. Alongside the file
 * drop list it stores a Preferred DropEffect entry, a four-byte integer that tells a paste whether
 * to move or copy. The query methods catch clipboard exceptions, log them and answer false or an
 * empty list rather than throw. CutFiles and CopyFilesToClipboard write the effect with
 * BitConverter, and TryExtractPreferredDropEffect reads it back through TryExtractInt.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using Connecter.IO;
using sybelio.Diagnostics;
using PathUtil = Connecter.IO.PathUtil;

namespace System.Windows
{

    public static class ClipboardService
    {
        /// <summary>
        /// This format is used by the Windows clipboard itself when file operations
        /// are performed from within Windows Explorer.
        /// </summary>
        public const string PreferredDropEffectFormat = "Preferred DropEffect";
        public const string RepositoryFormat = "Connecter.Repository";

        /// <summary>
        /// Only checks that the format is present; TryExtractPreferredDropEffect reads its value.
        /// </summary>
        public static bool ContainsPreferredDropEffect()
        {
            return Clipboard.ContainsData(PreferredDropEffectFormat);
        }

        public static bool ContainsFolderPathsInDropList()
        {
            StringCollection filesStringCollection = null;
            try
            {
                // Clipboard access can throw, for instance when another process holds the
                // clipboard open, so a failure is logged and treated as no match.
                filesStringCollection = Clipboard.GetFileDropList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while getting filesdroplist");
                return false;
            }

            foreach (string path in filesStringCollection)
            {
                // Returns true on the first path that PathUtil treats as a directory; an empty
                // list yields false.
                if (PathUtil.IsDirectoryPath(path))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ContainsFilePathsInDropList()
        {
            StringCollection filesStringCollection = null;
            try
            {
                filesStringCollection = Clipboard.GetFileDropList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while getting filesdroplist");
                return false;
            }

            foreach (string path in filesStringCollection)
            {
                // Same scan as the folder check, but it matches file paths.
                if (PathUtil.IsFilePath(path))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ContainsFilesDropList()
        {
            try
            {
                // Tests only that a drop list format is present, without looking at its paths.
                return Clipboard.ContainsFileDropList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while checking for files in drop list");
                return false;
            }
        }

        public static bool TryExtractPreferredDropEffect(out DragDropEffects effects)
        {
            int effectsInt = 0;
            if (TryExtractInt(PreferredDropEffectFormat, out effectsInt))
            {
                // The integer is cast straight to the flags enum, so a value written by CutFiles
                // comes back as DragDropEffects.Move.
                effects = (DragDropEffects)effectsInt;
                return true;
            }
            else
            {
                effects = DragDropEffects.None;
                return false;
            }
        }

        /// <summary>
        /// Only a MemoryStream payload counts. A stream shorter than four bytes makes ReadInt32
        /// throw, which is caught and reported as false.
        /// </summary>
        public static bool TryExtractInt(string format, out int value)
        {
            try
            {
                // The using disposes the stream returned by the clipboard. A payload of any other
                // type gives null and falls through to false.
                using (MemoryStream stream = Clipboard.GetData(format) as MemoryStream)
                {
                    if (stream != null)
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // Reads the first four bytes, which match the BitConverter bytes
                            // written by the cut and copy methods.
                            value = reader.ReadInt32();
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while extracting value from clipboard");
            }

            value = 0;
            return false;
        }

        public static bool TryGetFilesDropList(out IEnumerable<string> filesDropList)
        {
            try
            {
                // ToArray copies the paths, so the result no longer depends on the clipboard.
                filesDropList = Clipboard
                    .GetFileDropList()
                    .Cast<string>()
                    .ToArray();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while extracting files from drop list");
            }

            filesDropList = Enumerable.Empty<string>();
            return false;
        }

        public static bool TryGetFolderPathsFromDropList(out IEnumerable<string> folders)
        {
            try
            {
                var filesDropList = Clipboard
                        .GetFileDropList()
                        .Cast<string>()
                        .ToArray();

                // Succeeds even when no folder is present and returns an empty array; false means
                // only that the clipboard could not be read.
                folders = filesDropList
                        .Where(p => PathUtil.IsDirectoryPath(p))
                        .ToArray();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while extracting files from drop list");
            }

            folders = Enumerable.Empty<string>();
            return false;
        }

        /// <summary>
        /// Copies a file or a directory to the clipboard with cut behaviour.
        /// </summary>
        public static void CutFile(string filePath)
        {
            CutFiles(new[] { filePath });
        }

        public static void CutFiles(string[] filePaths)
        {
            // The drop list and the effect travel in one data object, so a paste in Explorer moves
            // the files rather than copying them.
            var dataObject = new DataObject();

            var filesCollection = new StringCollection();
            filesCollection.AddRange(filePaths);
            dataObject.SetFileDropList(filesCollection);

            var ms = new MemoryStream(BitConverter.GetBytes((int)DragDropEffects.Move));
            dataObject.SetData(PreferredDropEffectFormat, ms);

            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(dataObject, true);
        }

        public static void CopyFileToClipboard(string fullPath)
        {
            CopyFilesToClipboard(new[] { fullPath });
        }

        public static void CopyFilesToClipboard(string[] filePaths)
        {
            var dataObject = new DataObject();

            var filesCollection = new StringCollection();
            filesCollection.AddRange(filePaths);
            dataObject.SetFileDropList(filesCollection);

            // Same layout as CutFiles, with Copy as the requested effect.
            var ms = new MemoryStream(BitConverter.GetBytes((int)DragDropEffects.Copy));
            dataObject.SetData(PreferredDropEffectFormat, ms);

            Clipboard.SetDataObject(dataObject, true);
        }
    }
}
