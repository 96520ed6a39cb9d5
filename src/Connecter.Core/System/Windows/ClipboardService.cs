/*
 * Wrappers around the WPF Clipboard that catch exceptions from clipboard calls, log them and
 * return a fallback such as null, false or an empty sequence instead of throwing. Reads cover
 * text, the file drop list and the shell's "Preferred DropEffect" entry. Writes build a DataObject
 * through DataObjectService, so the clipboard data carries this instance's marker, then add the
 * file list and a four-byte effect value. Cut and copy differ only in that stored effect, which
 * TryExtractPreferredDropEffect decodes back.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Connecter;
using Connecter.IO;
using Connecter.Model;
using sybelio.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace System.Windows
{
	public static class ClipboardService
	{
		public static string GetText()
		{
			try
			{
				return Clipboard.GetText();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}

			return null;
		}

		public static bool ContainsPreferredDropEffect()
		{
			try
			{
				return Clipboard.ContainsData("Preferred DropEffect");
			}
			catch (Exception ex)
			{
				LogError(ex);
			}

			return false;
		}

		/// <summary>
		/// Checks whether the Clipboard contains the full path to a directory.
		/// </summary>
		public static bool ContainsFolderPathsInDropList()
		{
			StringCollection dropListItems = null;
			try
			{
				dropListItems = Clipboard.GetFileDropList();
			}
			catch (Exception ex)
			{
				LogError(ex, "Error while getting filesdroplist");

				return false;
			}

			// A failure on one entry is logged and the loop moves on to the next, so one bad path
			// does not hide a later directory.
			foreach (string item in dropListItems)
			{
				try
				{
					if (PathUtil.IsDirectoryPath(item))
						return true;
				}
				catch (Exception ex)
				{
					LogError(ex, "Error while checking folder path");
				}
			}

			return false;
		}

		/// <summary>
		/// Checks whether the Clipboard contains the full path to a file.
		/// </summary>
		public static bool ContainsFilePathsInDropList()
		{
			StringCollection dropListItems = null;
			try
			{
				dropListItems = Clipboard.GetFileDropList();
			}
			catch (Exception ex)
			{
				LogError(ex, "Error while getting filesdroplist");

				return false;
			}

			foreach (string item in dropListItems)
			{
				try
				{
					if (PathUtil.IsFilePath(item))
						return true;
				}
				catch (Exception ex)
				{
					LogError(ex, "Error while checking file path");
				}
			}

			return false;
		}

		/// <summary>
		/// Checks whether the clipboard contains any files.
		/// </summary>
		public static bool ContainsFilesDropList()
		{
			try
			{
				return Clipboard.ContainsFileDropList();
			}
			catch (Exception ex)
			{
				LogError(ex, "Error while checking for files in drop list");
			}

			return false;
		}

		public static bool TryExtractPreferredDropEffect(out DragDropEffects effects)
		{
			int efffectsValue;
			// Reads the value that CutFiles or CopyFilesToClipboard stored. For example, Move is 2
			// and is written on a little-endian machine as the bytes 2,0,0,0; ReadInt32 turns
			// these back into 2, and the cast gives DragDropEffects.Move.
			if (TryExtractInt("Preferred DropEffect", out efffectsValue))
			{
				effects = ((DragDropEffects) efffectsValue);

				return true;
			}
			else
			{
				effects = DragDropEffects.None;

				return false;
			}
		}

		public static bool TryExtractInt(string format, out int value)
		{
			try
			{
				// Only a MemoryStream payload is read; anything else falls through to a value of 0
				// and a result of false. The using blocks dispose the stream after the first four
				// bytes are read.
				MemoryStream memoryStream = Clipboard.GetData(format) as MemoryStream;
				if (memoryStream != null)
				{
					using (memoryStream)
					{
						using (var reader = new BinaryReader(memoryStream))
						{
							value = reader.ReadInt32();

							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}

			value = 0;

			return false;
		}

		public static bool TryGetFilesDropList(out IDropList dropList)
		{
			IEnumerable<string> filesDropList = null;
			// Wraps the raw strings in a DropList, so files, directories and other entries stay
			// mixed in Items.
			if (TryGetFilesDropList(out filesDropList))
			{
				dropList = new DropList(filesDropList);

				return true;
			}

			dropList = null;

			return false;
		}

		public static bool TryGetFilesDropList(out IEnumerable<string> filesDropList)
		{
			try
			{
				// ToArray takes a snapshot, so later enumeration does not touch the clipboard
				// again. On failure the out value is an empty sequence, whereas the FilePath and
				// DirectoryPath overloads below return null.
				filesDropList = Clipboard.GetFileDropList().Cast<string>().ToArray();

				return true;
			}
			catch (Exception ex)
			{
				LogError(ex, "Error while extracting files from drop list");
			}

			filesDropList = Enumerable.Empty<string>();

			return false;
		}

		public static bool TryGetFilesDropList(out IEnumerable<FilePath> filesDropList)
		{
			IEnumerable<string> fileDropList = null;
			if (TryGetFilesDropList(out fileDropList))
			{
				filesDropList = fileDropList.ToFilePaths();

				return true;
			}

			filesDropList = null;

			return false;
		}

		public static bool TryGetFilesDropList(out IEnumerable<DirectoryPath> filesDropList)
		{
			IEnumerable<string> fileDropList = null;
			if (TryGetFilesDropList(out fileDropList))
			{
				// Converts every entry without filtering out files; TryGetFolderPathsFromDropList
				// keeps only directories.
				filesDropList = fileDropList.ToDirectoryPaths();

				return true;
			}

			filesDropList = null;

			return false;
		}

		/// <summary>
		/// Extracts the folder paths from the clipboard drop-list.
		/// Returns false if the drop-list could not be read.
		/// </summary>
		/// <param name="folders"></param>
		public static bool TryGetFolderPathsFromDropList(out IEnumerable<string> folders)
		{
			try
			{
				var filesDropList = Clipboard.GetFileDropList().Cast<string>().ToArray();
				// Keeps only the entries PathUtil accepts as directories. An exception from that
				// check aborts the whole read and returns false with an empty sequence.
				folders = filesDropList.Where(p => PathUtil.IsDirectoryPath(p)).ToArray();

				return true;

			}
			catch (Exception ex)
			{
				LogError(ex, "Error while extracting files from drop list");
			}

			folders = Enumerable.Empty<string>();

			return false;
		}

		public static bool TryGetFolderPathsFromDropList(out IEnumerable<DirectoryPath> folders)
		{
			IEnumerable<string> filesDropList = null;
			if (TryGetFolderPathsFromDropList(out filesDropList))
			{
				folders = filesDropList.ToDirectoryPaths();

				return true;
			}

			folders = Enumerable.Empty<DirectoryPath>();

			return false;
		}

		public static void SetDataObject(string text)
		{
			try
			{
				Clipboard.SetDataObject(text);
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
		}

		public static void CutFile(string filePath)
		{
			CutFiles(new[] { filePath });
		}

		public static bool CutFiles(string[] filePaths)
		{
			try
			{
				System.Windows.DataObject clipboardData = DataObjectService.CreateDataObject();
				var filesDropList = new StringCollection();
				filesDropList.AddRange(filePaths);
				clipboardData.SetFileDropList(filesDropList);
				// Stores DragDropEffects.Move as four bytes under "Preferred DropEffect", the
				// value a paste reads to decide between moving and copying; CopyFilesToClipboard
				// writes Copy instead.
				clipboardData.SetData("Preferred DropEffect",
				                      new MemoryStream(BitConverter.GetBytes((int)DragDropEffects.Move)));

				// Passing true asks the clipboard to keep the data after the application exits.
				Clipboard.SetDataObject(clipboardData, true);

				return true;
			}
			catch (Exception ex)
			{
				LogError(ex);
			}

			return false;
		}

		public static void CutDirectory(DirectoryPath directoryPath)
		{
			CutFile(directoryPath.FullPath);
		}

		public static void CopyDirectoryToClipboard(DirectoryPath path)
		{
			CopyFileToClipboard(path.FullPath);
		}

		public static void CopyFileToClipboard(string fullPath)
		{
			CopyFilesToClipboard(new[] { fullPath });
		}

		public static bool CopyFilesToClipboard(string[] filePaths)
		{
			try
			{
				System.Windows.DataObject clipboardData = DataObjectService.CreateDataObject();
				var filesDropList = new StringCollection();
				filesDropList.AddRange(filePaths);
				clipboardData.SetFileDropList(filesDropList);
				clipboardData.SetData("Preferred DropEffect",
				                      new MemoryStream(BitConverter.GetBytes((int)DragDropEffects.Copy)));

				Clipboard.SetDataObject(clipboardData, true);

				return true;
			}
			catch (Exception ex)
			{
				LogError(ex);
			}

			return false;
		}

		public static bool CopyStringToClipboard(string value)
		{
			bool success = false;
			try
			{
				// success becomes true only if SetText returns without throwing.
				Clipboard.SetText(value);
				success = true;
			}
			catch (Exception ex)
			{
				LogError(ex);
			}

			return success;
		}

		private static void LogError(Exception ex, string message = "Error while working with the clipboard")
		{
			// Logging runs on a thread-pool task, so the clipboard method returns without waiting
			// for Log.Error to finish.
			Task.Run(() =>
			{
				Log.Error(ex, message);
			});
		}
	}
}
