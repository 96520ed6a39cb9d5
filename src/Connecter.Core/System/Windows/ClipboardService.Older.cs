/*
 * Static helpers over the WPF Clipboard for file drop lists: they check for files or folders, read
 * the list, and write cut or copy payloads. Cut and copy store the paths together with a Preferred
 * DropEffect stream holding an Int32, 2 for cut (DragDropEffects.Move) and 1 for copy
 * (DragDropEffects.Copy). TryExtractPreferredDropEffect reads that value back through
 * TryExtractInt. Several of the readers catch clipboard exceptions, log them, and return false or
 * an empty sequence instead of throwing.
 */
using System;
using System.Windows;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections;
using Connecter.IO;

namespace System.Windows
{
    public static class ClipboardService
    {
        /// <summary>
        /// Name of the clipboard format whose data is the four-byte drop-effect value. CutFiles and
        /// CopyFilesToClipboard write this format, and TryExtractPreferredDropEffect reads it.
        /// </summary>
        public const string PreferredDropEffectFormat = "Preferred DropEffect";
        public const string RepositoryFormat = "Connecter.Repository";

        public static Boolean ContainsPreferredDropEffect()
        {
            return Clipboard.ContainsData(PreferredDropEffectFormat);
        }

        public static bool ContainsFolderPathsInDropList()
        {
            StringCollection collection = null;
            try { collection = Clipboard.GetFileDropList(); }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while getting filesdroplist");
                return false;
            }

            // Returns on the first directory it finds. A path whose check throws is logged and
            // skipped, so the later paths are still tested. An empty list returns false.
            foreach (var filePath in collection)
            {
                try
                {
                    if (PathUtil.IsDirectoryPath(filePath))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    sybelio.Diagnostics.Log.Error(e, "Error while checking folder path");
                }
            }
            return false;
        }

        public static bool ContainsFilePathsInDropList()
        {
            StringCollection collection = null;
            try { collection = Clipboard.GetFileDropList(); }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while getting filesdroplist");
                return false;
            }

            // Same per-path scan as the folder check, but each path is tested with IsFilePath.
            foreach (var filePath in collection)
            {
                try
                {
                    if (PathUtil.IsFilePath(filePath))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    sybelio.Diagnostics.Log.Error(e, "Error while checking file path");
                }
            }
            return false;
        }

        public static Boolean ContainsFilesDropList()
        {
            try
            {
                return Clipboard.ContainsFileDropList();
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while checking for files in drop list");
                return false;
            }
        }

        /// <summary>
        /// The raw Int32 is cast directly to DragDropEffects, so 2 becomes Move and 1 becomes Copy.
        /// When there is no usable data, effects is set to None.
        /// </summary>
        public static Boolean TryExtractPreferredDropEffect(out DragDropEffects effects)
        {
            int raw = 0;
            if (TryExtractInt(PreferredDropEffectFormat, out raw))
            {
                effects = (DragDropEffects)raw;
                return true;
            }

            effects = DragDropEffects.None;
            return false;
        }

        public static Boolean TryExtractInt(String format, out int value)
        {
            // Only a MemoryStream payload counts. Missing data or data of any other type yields
            // null from the as-cast, which leads to a value of 0 and a false result. Exceptions
            // from GetData or ReadInt32 are not caught here and reach the caller.
            using (MemoryStream ms = Clipboard.GetData(format) as MemoryStream)
            {
                if (ms != null)
                {
                    using (BinaryReader r = new BinaryReader(ms))
                    {
                        // Reads the first four bytes as an Int32. BinaryReader reads in
                        // little-endian order.
                        value = r.ReadInt32();
                        return true;
                    }
                }
            }

            value = 0;
            return false;
        }

        public static Boolean TryGetFilesDropList(out IEnumerable<string> filesDropList)
        {
            try
            {
                var collection = Clipboard.GetFileDropList();
                // Copying into an array detaches the result from the clipboard's StringCollection.
                filesDropList = collection.Cast<String>().ToArray();
                return true;
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while extracting files from drop list");
            }

            filesDropList = Enumerable.Empty<string>();
            return false;
        }

        public static Boolean TryGetFolderPathsFromDropList(out IEnumerable<string> folders)
        {
            try
            {
                var collection = Clipboard.GetFileDropList();
                var filesAndFolders = collection.Cast<String>().ToArray();
                // Keeps only the paths that IsDirectoryPath accepts. Here an exception on any
                // single path lands in the outer catch and fails the whole call, unlike the
                // per-path handling in ContainsFolderPathsInDropList.
                folders = filesAndFolders.Where(p => PathUtil.IsDirectoryPath(p)).ToArray();
                return true;
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while extracting files from drop list");
            }

            folders = Enumerable.Empty<string>();
            return false;
        }

        public static void CutFile(string filePath)
        {
            CutFiles(new[] { filePath });
        }

        public static void CutFiles(string[] filePaths)
        {
            // A new DataObject is built each time, so a cut replaces all of the clipboard's
            // content.
            var clipData = new DataObject();

            var droplist = new StringCollection();
            droplist.AddRange(filePaths);
            clipData.SetFileDropList(droplist);

            // Writes the four bytes of the Int32 2 (DragDropEffects.Move), which marks the files
            // as cut.
            clipData.SetData(PreferredDropEffectFormat, new MemoryStream(BitConverter.GetBytes(2)));
            // Passing true for copy keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(clipData, true);
        }
        public static void CopyFileToClipboard(string fullPath)
        {
            CopyFilesToClipboard(new[] { fullPath });
        }

        public static void CopyFilesToClipboard(string[] filePaths)
        {

            var clipboardData = new DataObject();

            var droplist = new StringCollection();
            droplist.AddRange(filePaths);
            clipboardData.SetFileDropList(droplist);

            // Writes 1 (DragDropEffects.Copy), which marks the files as copied rather than cut.
            clipboardData.SetData(PreferredDropEffectFormat, new MemoryStream(BitConverter.GetBytes(1)));
            Clipboard.SetDataObject(clipboardData, true);
        }

        public static void CopyStringToClipboard(string value)
        {
            // Replaces the clipboard content with plain text, so any file drop list that was there
            // is gone.
            Clipboard.SetText(value);
        }
    }
}
