/*
 * Unpacks the entries of a zip package whose full name begins with "Assets" into a destination
 * directory, dropping that leading folder, and reports which target files were already there.
 * ExecuteAsync runs the work on a thread-pool task. It creates the destination directory, then
 * ExtractToFolderAsync opens the archive, maps every entry to a destination path and extracts the
 * entries one after another. Existing files are left untouched; each one's data object is flagged
 * instead, and the flagged paths go into the successful result. Any exception, including a
 * rejected entry path, is logged and returned as a failed result rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class ExtractUAssetPackageAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly ExtractUAssetPackageActionParams mParams;

		public ExtractUAssetPackageAction(IFileSystem fileSystem, ExtractUAssetPackageActionParams prms)
			: base()
		{
			this.mFileSystem = fileSystem;
			this.mParams = prms;
		}

		public Task<ExtractUPackageResult> ExecuteAsync()
		{
			return Task.Run(async () =>
			{
				ExtractUPackageResult result = null;
				try
				{
					mFileSystem.CreateDirectoryIfNotExists(this.mParams.DestDirectoryPath);

					// Must be awaited before the filtering below, because the already-exists flags
					// are only set while entries are extracted.
					AssetExtractionData[] dataArray = await ExtractToFolderAsync().ConfigureAwait(continueOnCapturedContext: false);

					IEnumerable<AssetExtractionData> dataOfEntriesAlreadyExistingsInFileSystem = dataArray.Where(d => d.DestFileAlreadyExistsInFS);
					List<FilePath> alreadyExistingsAssetPaths = dataOfEntriesAlreadyExistingsInFileSystem.Select(d => d.DestFilePath).ToList();

					// An empty list here means every selected entry was newly written.
					result = ExtractUPackageResult.Successful(alreadyExistingsAssetPaths);
				}
				catch (Exception ex)
				{
					// Catching here means the returned task does not fault on bad input; callers
					// check HasFailed or Exception instead.
					Log.Error(ex, "Error while unpackaging asset");
					result = ExtractUPackageResult.Failed(ex);
				}

				return result;
			});
		}

		private Task<AssetExtractionData[]> ExtractToFolderAsync()
		{
			return mFileSystem.OpenZipArchiveForReadingAsync(mParams.PackageFilePath, async zipArchive =>
			{
				// Entries outside the leading "Assets" folder are ignored and never written.
				ZipArchiveEntry[] filteredEntries = zipArchive.Entries.Where(e => e.FullName.StartsWith("Assets")).ToArray();
				// ToArray maps and validates every entry before any file is written, so one entry
				// that points outside the destination aborts the run with nothing extracted.
				AssetExtractionData[] dataArray = filteredEntries.Select(this.GetDataForEntry).ToArray();

				foreach (AssetExtractionData assetExtractionData in dataArray)
				{
					// Extraction runs sequentially and inside the archive callback, because entry
					// streams are only readable while the archive is open.
					await ExtractEntryToFolderAsync(assetExtractionData).ConfigureAwait(continueOnCapturedContext: false);
				}

				return dataArray;
			});
		}

		private AssetExtractionData GetDataForEntry(ZipArchiveEntry entry)
		{
			string entrySubPath = this.GetEntrySubPath(entry);
			FilePath destFilePath = this.mParams.DestDirectoryPath.GetFilePath(entrySubPath);

			return new AssetExtractionData(entry, destFilePath);
		}

		private async Task ExtractEntryToFolderAsync(AssetExtractionData data)
		{
			// Existing destination files are never overwritten; they are only recorded through the
			// flag in the else branch.
			if (!mFileSystem.FileExists(data.DestFilePath))
			{
				// Creates nested subfolders from the entry path, for example the Maps folder for a
				// destination of Maps/Level.umap.
				this.mFileSystem.CreateDirectoryIfNotExists(data.DestFilePath.DirectoryPath);
				using (Stream entryStream = data.Entry.Open())
				{
					await mFileSystem.CreateFileAsync(data.DestFilePath, entryStream, false).ConfigureAwait(false);
				}
			}
			else
			{
				data.DestFileAlreadyExistsInFS = true;
			}
		}

		private string GetEntrySubPath(ZipArchiveEntry entry)
		{
			string fullName = entry.FullNameAsFileSystemSubPath();

			fullName = this.RemoveAssetsDirectoryNameFromPath(fullName);

			if (!IsRelativeSubPathWithinDirectory(fullName))
			{
				throw new InvalidDataException("Package entry '" + entry.FullName + "' points outside of the destination directory.");
			}

			return fullName;
		}

		/// <summary>
		/// Returns false for a rooted path and for any path that has a segment equal to ".." after
		/// trimming spaces. For example, "Maps/../../x" is rejected, while "a..b/x" passes because
		/// no segment is exactly "..".
		/// </summary>
		private static bool IsRelativeSubPathWithinDirectory(string subPath)
		{
			if (Path.IsPathRooted(subPath))
			{
				return false;
			}

			return subPath
				.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })
				.All(segment => segment.Trim() != "..");
		}

		private string RemoveAssetsDirectoryNameFromPath(string subPath)
		{
			// Drops the first seven characters, "Assets" plus one separator. For example,
			// "Assets/Maps/Level.umap" becomes "Maps/Level.umap".
			return subPath.Remove(0, "Assets".Length + 1 /* we need to remove the slash too, hence the +1 */);
		}

		/// <summary>
		/// Pairs an archive entry with its computed destination, and carries a mutable flag that
		/// ExtractEntryToFolderAsync sets when the target already exists.
		/// </summary>
		private class AssetExtractionData
		{
			public ZipArchiveEntry Entry
			{
				get;
				private set;
			}

			public FilePath DestFilePath
			{
				get;
				private set;
			}

			public bool DestFileAlreadyExistsInFS
			{
				get;
				set;
			}

			public AssetExtractionData(ZipArchiveEntry entry, FilePath destFilePath)
			{
				this.Entry = entry;
				this.DestFilePath = destFilePath;
			}
		}
	}
}
