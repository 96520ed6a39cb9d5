/*
 * Scans directory trees for files whose names match the file names of web products and records
 * each match as a Products_UserItems entry in the workspace. StartMatchAsync queues a run that
 * builds a name-to-product-file map and walks the directories depth-first. For each file whose
 * name is in the map, it compares MD5 hashes to decide between linking the file to a product file
 * and recording it as user-added. Subclasses react through the virtual hooks, which run on the
 * worker thread.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.WebProducts.DC.Utility;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.WebProducts.DC
{
	internal abstract class ProductFilesMatcherBase
	{
		/// <summary>
		/// Runs are queued on the scheduler built in the constructor, whose thread name is Name
		/// plus "Thread", for example "ManualMatcherThread".
		/// </summary>
		private readonly TaskFactory mTaskFactory;

		protected readonly object mLock = new object();
		protected readonly object mMatchSyncLock;
		/// <summary>
		/// These names are compared with encoded product file names using the array's default,
		/// case-sensitive comparison.
		/// </summary>
		private readonly string[] mFileNamesExcludeFilter = new[] { "thumbs.db", "readme.txt" };
		private readonly IFileSystem mFileSystem;
		private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;

		public string Name { get; private set; }

		protected ProductFilesMatcherBase(string name, object syncLock, IFileSystem fileSystem, IWebProductsWorkspaceServiceProvider webProductsServiceProvider)
		{
			Name = name;
			mMatchSyncLock = syncLock;
			mFileSystem = fileSystem;
			mWebProductsWorkspaceServiceProvider = webProductsServiceProvider;

			var taskScheduler = new SingleThreadTaskScheduler(string.Format("{0}Thread", Name));
			mTaskFactory = new TaskFactory(taskScheduler);
		}

		protected Task StartMatchAsync(IEnumerable<DirectoryPath> directories, IEnumerable<IWebProduct> webProducts, CancellationToken ct)
		{
			return StartMatchAsync(directories, webProducts, null, ct);
		}

		/// <summary>
		/// The token also goes to StartNew, so a run cancelled before it starts does not execute.
		/// Cancellation inside the run propagates out. Any other exception goes to
		/// OnErrorWhileMatching and does not fault the task. The finally block releases
		/// mMatchSyncLock and ignores SynchronizationLockException when this thread holds no lock,
		/// as with the base OnBeforeMatchFiles.
		/// </summary>
		protected Task StartMatchAsync(IEnumerable<DirectoryPath> directories, IEnumerable<IWebProduct> webProducts, Action<int, int> onProductFilesMathed, CancellationToken ct)
		{
			lock (mLock)
			{
				return mTaskFactory.StartNew(() =>
				{
					try
					{
						OnBeforeMatchFiles();
						MatchFilesFromDirectories(directories, webProducts, onProductFilesMathed, ct);
					}
					catch (OperationCanceledException)
					{
						throw;
					}
					catch (Exception ex)
					{
						OnErrorWhileMatching(ex);
					}
					finally
					{
						try
						{
							Monitor.Exit(mMatchSyncLock);
						}
						catch (SynchronizationLockException) { }

						OnMatchingFinished();
					}
				}, ct);
			}
		}

		protected virtual void OnBeforeMatchFiles() { }

		protected virtual void OnMatchingFinished() { }

		protected virtual void OnBeforeMatchFilesFromDirectory(DirectoryPath directory) { }

		protected virtual void OnAfterMatchFilesFromDirectory(DirectoryPath directory) { }

		protected virtual void OnBeforeMatchFile(string fileFullPath) { }

		protected virtual void OnAfterMatchFile(string fileFullPath, int matchedProductFilesCount) { }

		protected virtual void OnDirectoryNotFound(DirectoryPath directoryPath) { }

		protected virtual void OnErrorWhileMatching(Exception ex) { }

		protected virtual void OnErrorWhileMatchingDirectory(DirectoryPath directoryPath, Exception ex) { }

		protected virtual void OnErrorWhileMatchingFile(string filePath, Exception ex) { }
		
		/// <summary>
		/// Returns before any disk access when no product file names need matching. Popping from a
		/// stack makes the walk depth-first. A missing directory gets OnDirectoryNotFound and the
		/// after-hook, and nothing under it is visited.
		/// </summary>
		private void MatchFilesFromDirectories(IEnumerable<DirectoryPath> rootDirectories, IEnumerable<IWebProduct> webProducts, Action<int, int> onProductFilesMathed, CancellationToken ct)
		{
			var fileNameProductFileMap = GetProductFilesToMatch(webProducts);

			if (!fileNameProductFileMap.Any())
				return;

			ct.ThrowIfCancellationRequested();

			var dirStack = new Stack<DirectoryPath>(rootDirectories);
			while (dirStack.Any())
			{
				ct.ThrowIfCancellationRequested();

				var directory = dirStack.Pop();

				try
				{
					OnBeforeMatchFilesFromDirectory(directory);

					if (!mFileSystem.DirectoryExists(directory))
					{
						OnDirectoryNotFound(directory);
						OnAfterMatchFilesFromDirectory(directory);

						continue;
					}

					MatchFilesFromDirectory(directory, fileNameProductFileMap, onProductFilesMathed, ct);
					OnAfterMatchFilesFromDirectory(directory);

					ct.ThrowIfCancellationRequested();

					var subDirs = mFileSystem.EnumerateDirectories(directory.FullPath, SearchOption.TopDirectoryOnly);

					ct.ThrowIfCancellationRequested();

					dirStack.PushRange(subDirs.ToDirectoryPaths());
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					// A failure is logged and the walk continues with the rest of the stack. If
					// the failure came before the push, that directory's subdirectories are
					// skipped.
					OnErrorWhileMatchingDirectory(directory, ex);
					if (ex is PathTooLongException ||
						ex is UnauthorizedAccessException ||
						ex is SecurityException ||
						ex is IOException)
					{
						Log.Error(ex, "{0} Error occured when mathing product files from directory {1}", Name, directory);
					}
					else
					{
						Log.Error(ex, "{0} Unexpected Error occured when mathing product files from directory {1}", Name, directory);
					}
				}
			}
		}

		/// <summary>
		/// A failing file goes to OnErrorWhileMatchingFile and the loop moves on; only cancellation
		/// stops it.
		/// </summary>
		private void MatchFilesFromDirectory(DirectoryPath directory, Dictionary<string, List<ProductFile>> fileNameProductFileMap, Action<int, int> onProductFilesMathed, CancellationToken ct)
		{
			var files = mFileSystem.EnumerateFiles(directory.FullPath, "*", SearchOption.TopDirectoryOnly);

			foreach (var file in files)
			{
				try
				{
					OnBeforeMatchFile(file);

					var matchedProductFilesCount = MatchFile(file, fileNameProductFileMap, onProductFilesMathed, ct);

					OnAfterMatchFile(file, matchedProductFilesCount);
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					OnErrorWhileMatchingFile(file, ex);
				}
			}
		}

		/// <summary>
		/// Returns the number of items recorded for this file. It returns 0, without hashing, when
		/// the encoded name is not in the case-insensitive map.
		/// </summary>
		private int MatchFile(string fsFileFullPath, Dictionary<string, List<ProductFile>> mFileNameProductFileMap, Action<int, int> onProductFilesMathed, CancellationToken ct)
		{
			var fsFileFullPathEnc = FileSystemPathEncoder.EncodeFilePath(fsFileFullPath);
			ct.ThrowIfCancellationRequested();

			var fname = Path.GetFileName(fsFileFullPath);
			var fnameEnc = FileSystemPathEncoder.EncodeFilePath(fname);

			List<ProductFile> productFiles = null;
			if (!mFileNameProductFileMap.TryGetValue(fnameEnc, out productFiles))
				return 0;

			var productFilesToAdd = new List<ProductFile>();
			var userAddedFilesToAdd = new List<ProductFile>();
			var physicalFileHash = FileUtils.GenerateMD5HashHex(fsFileFullPath);

			foreach (var productFile in productFiles)
			{
				var physicalFile = productFile.PhysicalMatch;
				// Only candidates with no physical match, or whose matched file is gone from disk,
				// are compared.
				if (physicalFile == null || !mFileSystem.FileExists(physicalFile.FullPath))
				{
					var fileComparison = DCWebProductFilesServiceProvider.CompareHashes(physicalFileHash, productFile);
					if (fileComparison == FileComparison.NOT_EQUAL)
					{
						// A mismatch is recorded as user-added only while no link has been found
						// and the product has no unlinked item at this encoded path. Example: A
						// mismatches and is added, B gives another result and replaces it, and C
						// is skipped, so the method returns 1.
						var addAsCustomFile = productFilesToAdd.Any()
							? false
							: !productFile.Product.PhysicalFiles.Any(pfile => pfile.ProductFile == null && string.Equals(pfile.FullPathEnc, fsFileFullPathEnc));

						if (addAsCustomFile)
							userAddedFilesToAdd.Add(productFile);
					}
					else
					{
						// Any result other than NOT_EQUAL counts as a link and discards the
						// user-added candidates collected so far.
						userAddedFilesToAdd.Clear();
						productFilesToAdd.Add(productFile);
					}
				}
			}

			ct.ThrowIfCancellationRequested();

			if (productFilesToAdd.Any() || userAddedFilesToAdd.Any())
			{
				// All changes for this file go through one workspace command and a single
				// SaveChanges. A linked product file's stale match is detached from its product
				// and deleted before the new item is built.
				mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(delegate (IWorkspaceCommandContext commandContext)
				{
					var dataProvider = commandContext.GetDataProviderFor<Products_UserItems>();

					foreach (var pfile in productFilesToAdd)
					{
						var oldMatchedFile = pfile.PhysicalMatch;
						if (oldMatchedFile != null)
						{
							pfile.Product.PhysicalFiles.Remove(oldMatchedFile);
							pfile.PhysicalMatch = null;
							dataProvider.Delete(oldMatchedFile);
						}

						var newMatchedFile = new Products_UserItems();
						newMatchedFile.FullPath = fsFileFullPath;
						newMatchedFile.FullPathEnc = fsFileFullPathEnc;
						newMatchedFile.FileHash = physicalFileHash;
						newMatchedFile.Product = pfile.Product;
						newMatchedFile.ProductFile = pfile;
					}

					foreach (var pfile in userAddedFilesToAdd)
					{
						// User-added items carry the product but no ProductFile link, which is
						// what the path check above tests.
						var newMatchedFile = new Products_UserItems();
						newMatchedFile.FullPath = fsFileFullPath;
						newMatchedFile.FullPathEnc = fsFileFullPathEnc;
						newMatchedFile.FileHash = physicalFileHash;
						newMatchedFile.Product = pfile.Product;
					}

					commandContext.SaveChanges();
				});

				// Invoked once per file that produced items, after the command has been started.
				if (onProductFilesMathed != null)
					onProductFilesMathed(productFilesToAdd.Count, userAddedFilesToAdd.Count);
			}

			return productFilesToAdd.Count + userAddedFilesToAdd.Count;
		}

		/// <summary>
		/// Maps each encoded file name to the distinct product files that share it, ignoring case
		/// and skipping null ProductFile entries. A product file that is not a DCWebProductFile
		/// makes the cast throw, which ends the run through OnErrorWhileMatching.
		/// </summary>
		private Dictionary<string, List<ProductFile>> GetProductFilesToMatch(IEnumerable<IWebProduct> webProducts)
		{
			var fileNameProductFileMap = new Dictionary<string, List<ProductFile>>(StringComparer.OrdinalIgnoreCase);

			foreach (var webProduct in webProducts)
			{
				var allProductFiles = webProduct.ProductFiles
					.Cast<DCWebProductFile>()
					.Where(pfile => pfile.ProductFile != null)
					.Select(pfile => pfile.ProductFile)
					.ToArray();

				foreach (var productFile in allProductFiles)
				{
					var fname = FileSystemPathEncoder.EncodeFilePath(productFile.FileName);

					if (mFileNamesExcludeFilter.Contains(fname))
						continue;

					List<ProductFile> productFiles = null;
					if (!fileNameProductFileMap.TryGetValue(fname, out productFiles))
					{
						productFiles = new List<ProductFile>();
						fileNameProductFileMap.Add(fname, productFiles);
					}

					if (!productFiles.Contains(productFile))
						productFiles.Add(productFile);
				}
			}

			return fileNameProductFileMap;
		}
	}
}
