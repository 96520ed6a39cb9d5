using System;
using System.Collections.Generic;
using Connecter.IO;
using sybelio.IO;
using System.IO;
using Connecter.Model;

namespace Connecter.Components.DuplicateAssetsFinder
{
	/// <summary>
	/// Wraps one directory and creates neighbouring enumerators on demand. They all share this
	/// instance's file system, items manager and settings.
	/// </summary>
	internal class FindDuplicateAssetsDirectoryEnumerator
	{
		private readonly IFileSystem mFileSystem;
		private readonly IItemsManager mAssetsManager;
		private readonly DuplicateAssetsFinderSettings mFinderSettings;
		private List<IFileInfo> mFilesCache;
		private FindDuplicateAssetsDirectoryEnumerator mParentDirectoryEnumerator;
		private List<FindDuplicateAssetsDirectoryEnumerator> mSubDirectoriesEnumerators;

		public DirectoryPath DirectoryPath
		{
			get;
			set;
		}

		public FindDuplicateAssetsDirectoryEnumerator ParentDirectoryEnumerator
		{
			get
			{
				// The parent is built on first access. A root directory has none, so this returns
				// null there. Children get this instance assigned directly, so walking back up
				// reuses it instead of building a new one.
				if (mParentDirectoryEnumerator == null && !DirectoryPath.IsRoot)
				{
					mParentDirectoryEnumerator = new FindDuplicateAssetsDirectoryEnumerator(mFileSystem, mAssetsManager, mFinderSettings, DirectoryPath.Parent);
				}

				return mParentDirectoryEnumerator;
			}
			private set { mParentDirectoryEnumerator = value; }
		}

		public IEnumerable<FindDuplicateAssetsDirectoryEnumerator> SubDirectoriesEnumerators
		{
			get
			{
				// Subdirectories are listed only once, and later calls return the same list. After
				// a failure the list keeps whatever entries were added before the error, and the
				// listing is not retried.
				if (mSubDirectoriesEnumerators == null)
				{
					mSubDirectoriesEnumerators = new List<FindDuplicateAssetsDirectoryEnumerator>();

					try
					{
						IEnumerable<string> subDirectoryPaths = mFileSystem.EnumerateDirectories( DirectoryPath.FullPath, SearchOption.TopDirectoryOnly );

						foreach (string subDirectoryPath in subDirectoryPaths)
						{
							var subDirectoryEnumerator = new FindDuplicateAssetsDirectoryEnumerator(mFileSystem, mAssetsManager, mFinderSettings, subDirectoryPath.ToDirectoryPath());
							subDirectoryEnumerator.ParentDirectoryEnumerator = this;

							mSubDirectoriesEnumerators.Add(subDirectoryEnumerator);
						}
					}
					catch (Exception e)
					{
						// Only IO, access and path-length errors are swallowed. Every other
						// exception propagates to the caller.
						if (e is IOException || e is UnauthorizedAccessException || e is PathTooLongException)
						{
							// Do nothing.
						}
						else
						{
							throw;
						}
					}
				}

				return mSubDirectoriesEnumerators;
			}
		}

		public FindDuplicateAssetsDirectoryEnumerator(IFileSystem fileSystem, IItemsManager assetsManager, DuplicateAssetsFinderSettings settings, DirectoryPath directoryPath)
		{
			mFileSystem = fileSystem;
			mAssetsManager = assetsManager;
			mFinderSettings = settings;
			DirectoryPath = directoryPath;
		}

		public List<IFileInfo> EnumerateFiles()
		{
			if (mFilesCache != null)
			{
				return mFilesCache;
			}

			mFilesCache = new List<IFileInfo>();

			try
			{
				// Only the top level is listed. Deeper files are reached through
				// SubDirectoriesEnumerators.
				IEnumerable<IFileInfo> fileInfos = mFileSystem.EnumerateFileInfos(DirectoryPath.FullPath, "*", SearchOption.TopDirectoryOnly);
				mFilesCache.AddRange(fileInfos);
			}
			catch (Exception e)
			{
				if (e is IOException || e is UnauthorizedAccessException || e is PathTooLongException)
				{
					// Do nothing.
				}
				else
				{
					throw;
				}
			}

			return mFilesCache;
		}
	}
}
