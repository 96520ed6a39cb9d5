using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter
{
	/// <summary>
	/// Extension methods related to input/output processing.
	/// </summary>
	public static class IOExtensions
	{
		/// <summary>
		/// Gets <see cref="FileInfo.Length"/> value within try-catch block.
		/// </summary>
		/// <param name="fileInfo"><see cref="IFileInfo"/> to get the length from.</param>
		/// <param name="length">Output <see cref="FileInfo.Length"/>.</param>
		/// <returns>True if length was successfully got. False when an error occurred while getting it.</returns>
		public static bool TryGetLength(this IFileInfo fileInfo, out Int64 length)
		{
			// Any exception from the getter is swallowed, so a missing file, denied access or I/O
			// error all give false with length 0.
			try
			{
				length = fileInfo.Length;
				return true;
			}
			catch (Exception)
			{
				length = 0;
				return false;
			}
		}

		/// <summary>
		/// Gets <see cref="FileInfo.CreationTime"/> value within try-catch block.
		/// </summary>
		/// <param name="fileInfo"><see cref="IFileInfo"/> to get the creation time from.</param>
		/// <param name="creationTime">Output <see cref="FileInfo.CreationTime"/>.</param>
		/// <returns>True if creation time was successfully got. False when an error occurred while getting it.</returns>
		public static bool TryGetCreationTime(this IFileInfo fileInfo, out DateTime creationTime)
		{
			// Any exception is swallowed; on failure the out value is DateTime.MinValue, so
			// callers must test the return value rather than the date.
			try
			{
				creationTime = fileInfo.CreationTime;
				return true;
			}
			catch (Exception)
			{
				creationTime = DateTime.MinValue;
				return false;
			}
		}

		/// <summary>
		/// Gets <see cref="FileInfo.LastAccessTime"/> value within try-catch block.
		/// </summary>
		/// <param name="fileInfo"><see cref="IFileInfo"/> to get the last access time from.</param>
		/// <param name="lastAccessTime">Output <see cref="FileInfo.LastAccessTime"/>.</param>
		/// <returns>True if last access time was successfully got. False when an error occurred while getting it.</returns>
		public static bool TryGetLastAccessTime(this IFileInfo fileInfo, out DateTime lastAccessTime)
		{
			try
			{
				lastAccessTime = fileInfo.LastAccessTime;
				return true;
			}
			catch (Exception)
			{
				lastAccessTime = DateTime.MinValue;
				return false;
			}
		}

		/// <summary>
		/// Gets <see cref="FileInfo.LastWriteTime"/> value within try-catch block.
		/// </summary>
		/// <param name="fileInfo"><see cref="IFileInfo"/> to get the last write time from.</param>
		/// <param name="lastWriteTime">Output <see cref="FileInfo.LastWriteTime"/>.</param>
		/// <returns>True if last write time was successfully got. False when an error occurred while getting it.</returns>
		public static bool TryGetLastWriteTime(this IFileInfo fileInfo, out DateTime lastWriteTime)
		{
			try
			{
				lastWriteTime = fileInfo.LastWriteTime;
				return true;
			}
			catch (Exception)
			{
				lastWriteTime = DateTime.MinValue;
				return false;
			}
		}

		/// <summary>
		/// Returns DateTime.MinValue on any exception, so MinValue stands for "unknown" and a
		/// caller cannot tell it apart from a real time of that value.
		/// </summary>
		public static DateTime TryGetLastWriteTime(this IDirectoryInfo directoryInfo)
		{
			try
			{
				return directoryInfo.LastWriteTime;
			}
			catch (Exception) { }
			return DateTime.MinValue;
		}

		public static DateTime TryGetCreationTime(this IDirectoryInfo directoryInfo)
		{
			try
			{
				return directoryInfo.CreationTime;
			}
			catch (Exception) { }
			return DateTime.MinValue;
		}

		/// <summary>
		/// Same as the IDirectoryInfo overload, for the concrete DirectoryInfo type.
		/// </summary>
		public static DateTime TryGetLastWriteTime(this DirectoryInfo directoryInfo)
		{
			try
			{
				return directoryInfo.LastWriteTime;
			}
			catch (Exception) { }
			return DateTime.MinValue;
		}

		public static DateTime TryGetCreationTime(this DirectoryInfo directoryInfo)
		{
			try
			{
				return directoryInfo.CreationTime;
			}
			catch (Exception) { }
			return DateTime.MinValue;
		}


		/// <summary>
		/// Checks whether file path is null or empty
		/// </summary>
		public static bool IsNullOrEmpty(this FilePath filePath)
		{
			return (filePath == null || filePath == FilePath.Empty);
		}

		/// <summary>
		/// Checks whether directory path is null or empty
		/// </summary>
		public static bool IsNullOrEmpty(this DirectoryPath directoryPath)
		{
			return (directoryPath == null || directoryPath == DirectoryPath.Empty);
		}

		/// <summary>
		/// Checks whether file name is null or empty
		/// </summary>
		public static bool IsNullOrEmpty(this FileName fileName)
		{
			return (fileName == null || fileName == FileName.Empty);
		}

		/// <summary>
		/// Checks whether file extension is null or empty
		/// </summary>
		public static bool IsNullOrEmpty(this FileExtension fileExtension)
		{
			return (fileExtension == null || fileExtension == FileExtension.Empty);
		}

		/// <summary>
		/// Checks whether directory name is null or empty
		/// </summary>
		public static bool IsNullOrEmpty(this DirectoryName directoryName)
		{
			return (directoryName == null || directoryName == DirectoryName.Empty);
		}

		/// <summary>
		/// Checks whether file path is NOT null or empty
		/// </summary>
		public static bool IsNotNullOrEmpty(this FilePath filePath)
		{
			return !IsNullOrEmpty(filePath);
		}

		/// <summary>
		/// Checks whether directory path is NOT null or empty
		/// </summary>
		public static bool IsNotNullOrEmpty(this DirectoryPath directoryPath)
		{
			return !IsNullOrEmpty(directoryPath);
		}

		/// <summary>
		/// Checks whether file name is NOT null or empty
		/// </summary>
		public static bool IsNotNullOrEmpty(this FileName fileName)
		{
			return !IsNullOrEmpty(fileName);
		}

		/// <summary>
		/// Checks whether file extension is NOT null or empty
		/// </summary>
		public static bool IsNotNullOrEmpty(this FileExtension fileExtension)
		{
			return !IsNullOrEmpty(fileExtension);
		}

		/// <summary>
		/// Checks whether directory name is NOT null or empty
		/// </summary>
		public static bool IsNotNullOrEmpty(this DirectoryName directoryName)
		{
			return !IsNullOrEmpty(directoryName);
		}


		/// <summary>
		/// Gets array of bytes from Stream;
		/// </summary>
		/// <param name="stream">Stream to get array of bytes from</param>
		/// <returns>Array of bytes from stream</returns>
		public static byte[] GetData(this Stream stream)
		{
			// The stream is read from its current position to its end; bytes before the current
			// position are not included.
			using (var memoryStream = stream.ToMemoryStream())
			{
				return memoryStream.ToArray();
			}
		}

		public static byte[] GetData(this MemoryStream memoryStream) => memoryStream.ToArray();

		/// <summary>
		/// Length throws on streams that cannot seek; any such exception gives valueIfNotAvailable
		/// instead.
		/// </summary>
		public static Int64 TryGetLength(this Stream stream, Int64 valueIfNotAvailable = 0)
		{
			try
			{
				return stream.Length;
			}
#pragma warning disable RECS0022 // A catch clause that catches System.Exception and has an empty body
			catch (Exception) { }
#pragma warning restore RECS0022 // A catch clause that catches System.Exception and has an empty body

			return valueIfNotAvailable;
		}

		/// <summary>
		/// Sets position on 0 if required. If current position is not 0 and stream can not seek, throws <see cref="InvalidOperationException"/>
		/// </summary>
		public static void TryResetPositionOrThrow(this Stream stream)
		{
			// A stream already at 0 is accepted even when it cannot seek, so only a moved,
			// non-seekable stream throws.
			if (stream.Position != 0)
			{
				if (!stream.CanSeek)
				{
					throw new InvalidOperationException(@"Cannot operate on stream that is not seekable and is not at beginning");
				}

				stream.Position = 0;
			}
		}

		/// <summary>
		/// Asynchronously gets array of bytes from Stream;
		/// </summary>
		/// <param name="stream">Stream to get array of bytes from</param>
		/// <param name="continueOnCapturedContext">False to perform the completion operation on the thread where it ends. True to force a return to the captured context after the operation completes</param>
		/// <returns>Array of bytes from stream</returns>
		public static async Task<byte[]> GetDataAsync(this Stream stream, Boolean continueOnCapturedContext = false)
		{
			using (var memoryStream = await stream.ToMemoryStreamAsync(continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext))
			{
				return memoryStream.ToArray();
			}
		}

		/// <summary>
		/// The caller owns the returned stream and must dispose it; copying starts at the source's
		/// current position.
		/// </summary>
		public static MemoryStream ToMemoryStream(this Stream stream)
		{
			MemoryStream memoryStream = new MemoryStream();
			stream.CopyTo(memoryStream);
			// Rewound so the caller reads the copied bytes from the start; without this the stream
			// would sit at its end.
			memoryStream.Position = 0;
			return memoryStream;
		}

		public static MemoryStream ToMemoryStream(this Byte[] bytes) => new MemoryStream(bytes);

		/// <summary>
		/// Performs action on array of bytes as stream
		/// </summary>
		/// <param name="bytes">Bytes to stream</param>
		/// <param name="action">Action to perform on stream</param>
		public static void OnAsStream(this Byte[] bytes, Action<Stream> action)
		{
			// The stream is disposed as soon as the action returns, so the action must not keep it
			// for later use.
			using (var memoryStream = bytes.ToMemoryStream())
			{
				action(memoryStream);
			}
		}

		public static async Task OnAsStreamAsync(this Byte[] bytes, Func<Stream, Task> action)
		{
			using (var memoryStream = bytes.ToMemoryStream())
			{
				// Awaiting inside the using keeps the stream alive until the action's task
				// finishes.
				await action(memoryStream).ConfigureAwait(false);
			}
		}

		public static async Task<TResult> OnAsStreamAsync<TResult>(this Byte[] bytes, Func<Stream, Task<TResult>> action)
		{
			using (var memoryStream = bytes.ToMemoryStream())
			{
				return await action(memoryStream).ConfigureAwait(false);
			}
		}

		public static async Task<MemoryStream> ToMemoryStreamAsync(this Stream stream, Boolean continueOnCapturedContext = false)
		{
			MemoryStream memoryStream = new MemoryStream();
			await stream.CopyToAsync(memoryStream).ConfigureAwait(continueOnCapturedContext);
			memoryStream.Position = 0;
			return memoryStream;
		}

		public static IEnumerable<DirectoryPath> ToDirectoryPaths(this IEnumerable<String> paths)
		{
			// ToArray makes the conversion run at once, so an invalid path fails here rather than
			// later during enumeration.
			return paths.Select(p => DirectoryPath.Create(p)).ToArray();
		}

		public static IEnumerable<FilePath> ToFilePaths(this IEnumerable<String> paths)
		{
			return paths.Select(p => FilePath.Create(p)).ToArray();
		}

		public static List<FileExtension> ToFileExtensionsList(this IEnumerable<String> extensions)
		{
			return extensions.Select(p => FileExtension.Create(p)).ToList();
		}

		public static IReadOnlyList<FileExtension> ToFileExtensions(this IEnumerable<String> extensions)
		{
			return extensions.Select(p => FileExtension.Create(p)).ToArray();
		}

		public static FileExtension[] ToFileExtensionsArray(this IEnumerable<String> extensions)
		{
			return extensions.Select(p => FileExtension.Create(p)).ToArray();
		}

		public static ImmutableArray<FileExtension> ToFileExtensionsImmutableArray(this IEnumerable<String> extensions)
		{
			return extensions.Select(p => FileExtension.Create(p)).ToImmutableArray();
		}

		public static String ToFileBrowserFilterString(this IEnumerable<FileExtension> fileExtensions)
		{
			return fileExtensions.Select(e => e.Value).ToArray().ToFileBrowserFilterString();
		}

		/// <summary>
		/// The file name is a trimmed GUID string followed by the extension, e.g.
		/// "&lt;guid&gt;.txt" if the extension formats as ".txt".
		/// </summary>
		public static FilePath GetRandomFilePath(this DirectoryPath directoryPath, FileExtension extension)
		{
			return directoryPath.GetFilePath(String.Format("{0}{1}",
				GuidGenerator.NewStringGuid(isTrimmed: true),
				extension));
		}

		public static DirectoryPath GetRandomSubdirectoryPath(this DirectoryPath directoryPath)
		{
			return directoryPath.GetChildDirectoryPath(String.Format("{0}",
				GuidGenerator.NewStringGuid()));
		}
	}
}
