/*
 * Extends ZipArchive and ZipArchiveEntry with helpers that classify entries by path, read entry
 * content into memory or an XDocument, open byte arrays as archives for a callback, add files
 * named by FilePath values and extract an archive into an IFileSystem. The path rules come from
 * ZipArchiveService. The callback-style readers keep the archive and its stream alive only while
 * the callback runs.
 */
using Connecter.IO;
using Connecter;
using sybelio.IO;
using System.Threading.Tasks;

namespace System.IO.Compression
{
	public static class ZipExtensions
	{
		public static bool IsRootEntry(this ZipArchiveEntry entry)
		{
			return ZipArchiveService.IsRootEntry(entry.FullName);
		}

		public static bool IsFile(this ZipArchiveEntry entry)
		{
			return !entry.IsDirectory();
		}

		/// <summary>
		/// An entry counts as a directory only when its name passes ZipArchiveService.IsDirectory
		/// and its length is zero; a directory-style name with content is reported as a file,
		/// because IsFile is the plain negation.
		/// </summary>
		public static bool IsDirectory(this ZipArchiveEntry entry)
		{
			return ZipArchiveService.IsDirectory(entry.FullName) && (entry.Length == 0);
		}

		public static FileExtension FileExtension(this ZipArchiveEntry entry)
		{
			return Path.GetExtension(entry.FullName).ToFileExtension();
		}

		public static DirectoryName GetRootDirectoryName(this ZipArchiveEntry entry)
		{
			return ZipArchiveService.GetRootDirectoryName(entry.FullName);
		}

		public static DirectoryName FullNameAsDirectoryName(this ZipArchiveEntry entry)
		{
			return ZipArchiveService.GetFullNameAsDirectoryName(entry.FullName);
		}

		public static string FullNameAsFileSystemSubPath(this ZipArchiveEntry entry)
		{
			return ZipArchiveService.GetFullNameAsFileSystemSubPath(entry.FullName);
		}

	// System.IO.Compression.ZipArchive - Extensions
		public static void ReadAsArchive(this byte[] data, Action<ZipArchive> action)
		{
			// The archive and stream are disposed as soon as action returns, so entries and entry
			// streams taken from it must not be kept for later use.
			using (var ms = new MemoryStream(data))
			using (var archive = new ZipArchive(ms))
			{
				action(archive);
			}
		}

		public static ZipArchiveEntry GetEntry(this ZipArchive archive, ArchiveEntryPath path)
		{
			return archive.GetEntry(path.FullName);
		}

	// System.IO.Compression.ZipArchiveEntry - Extensions
		public static MemoryStream ToMemoryStream(this ZipArchiveEntry entry)
		{
			// The entry stream is disposed once the MemoryStream has been produced; the caller
			// owns the returned stream.
			using (var ms = entry.Open())
			{
				return ms.ToMemoryStream();
			}
		}

		public static async Task<MemoryStream> ToMemoryStreamAsync(this ZipArchiveEntry entry, bool continueOnCapturedContext = false)
		{
			using (var ms = entry.Open())
			{
				return await ms.ToMemoryStreamAsync(continueOnCapturedContext).ConfigureAwait(false);
			}
		}

		public static async Task<byte[]> GetDataAsync(this ZipArchiveEntry entry, bool continueOnCapturedContext = false)
		{
			// The continueOnCapturedContext flag governs only this await; the await inside
			// ToMemoryStreamAsync uses ConfigureAwait(false).
			using (MemoryStream memStream = await entry.ToMemoryStreamAsync(continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext))
			{
				return memStream.ToArray();
			}
		}

		public static async Task ReadAsArchiveAsync(this byte[] data, Func<ZipArchive, Task> actionAsync)
		{
			using (var ms = new MemoryStream(data))
			using (var archive = new ZipArchive(ms))
			{
				// Awaiting inside the using blocks keeps the archive open until the callback's
				// task completes.
				await actionAsync(archive).ConfigureAwait(false);
			}
		}

		public static ZipArchiveEntry CreateEntryFromFile(this ZipArchive zipArchive, FilePath filePath)
		{
			// Names the entry after the file alone rather than its full path.
			return zipArchive.CreateEntryFromFile(filePath, filePath.FileName);
		}

		public static ZipArchiveEntry CreateEntryFromFile(this ZipArchive zipArchive, FilePath filePath, string entryName)
		{
			return zipArchive.CreateEntryFromFile(filePath.FullPath, entryName);
		}

		public static ZipArchiveEntry CreateEntryFromFile(this ZipArchive zipArchive, FilePath filePath, FileName entryName)
		{
			return zipArchive.CreateEntryFromFile(filePath, entryName.Value);
		}

		public static ZipArchiveEntry CreateEntryFromFile(this ZipArchive zipArchive, FilePath filePath, CompressionLevel compressionLevel)
		{
			return zipArchive.CreateEntryFromFile(filePath, filePath.FileName, compressionLevel);
		}

		public static ZipArchiveEntry CreateEntryFromFile(this ZipArchive zipArchive, FilePath filePath, string entryName, CompressionLevel compressionLevel)
		{
			return zipArchive.CreateEntryFromFile(filePath.FullPath, entryName, compressionLevel);
		}

		public static ZipArchiveEntry CreateEntryFromFile(this ZipArchive zipArchive, FilePath filePath, FileName entryName, CompressionLevel compressionLevel)
		{
			return zipArchive.CreateEntryFromFile(filePath, entryName.Value, compressionLevel);
		}

		public static void ExtractToDirectory(this ZipArchive zipArchive, sybelio.IO.IFileSystem fileSystem, DirectoryPath directoryPath, bool overwriteExistingFiles)
		{
			foreach (var entry in zipArchive.Entries)
			{
				var path = entry.FullNameAsFileSystemSubPath(); // NOTE: This handles cleaning up FullNames.

				// Parent directories are created first because an archive may hold file entries
				// without separate directory entries; overwriteExistingFiles is passed to
				// CreateFile unchanged.
				if (entry.IsFile())
				{
					var filePath = directoryPath.GetFilePath(path);
					fileSystem.CreateDirectoryIfNotExists(filePath.DirectoryPath);

					using (var entryStream = entry.Open())
					{
						fileSystem.CreateFile(filePath, entryStream, overwriteExistingFiles);
					}
				}
				else if (entry.IsDirectory())
				{
					var newChildDirectoryPath = directoryPath.GetChildDirectoryPath(path);
					fileSystem.CreateDirectoryIfNotExists(newChildDirectoryPath);
				}
			}
		}

		public static System.Xml.Linq.XDocument LoadToXDocument(
			this ZipArchiveEntry entry,
			Xml.Linq.LoadOptions loadOptions = Xml.Linq.LoadOptions.PreserveWhitespace | Xml.Linq.LoadOptions.SetBaseUri)
		{
			System.Xml.Linq.XDocument xdoc = null;
			using (var zipEntryStream = entry.Open())
			{
				// Load reads the whole entry before the stream is disposed, so the returned
				// document stays usable after this method returns.
				xdoc = System.Xml.Linq.XDocument.Load(zipEntryStream, loadOptions);
			}
			return xdoc;
		}

		public static Task<System.Xml.Linq.XDocument> LoadToXDocumentAsync(
			this ZipArchiveEntry entry,
			Xml.Linq.LoadOptions loadOptions = System.Xml.Linq.LoadOptions.PreserveWhitespace | System.Xml.Linq.LoadOptions.SetBaseUri)
		{
			// Runs the synchronous load on the thread pool; the archive must stay open until the
			// task completes.
			return Task.Run(() => entry.LoadToXDocument(loadOptions));
		}
	}
}
