/*
 * Searches configured directories on a background task for files whose names match the external
 * files of each directory-files pair, records where each one was found, and can relink the files
 * to those locations. ExecuteAsync groups a pair's files by name, enumerates each directory of the
 * pair, and passes every enumerated file to MatchEntriesToFileAsync. All changes to the file view
 * models go through the dispatcher service at Background priority, while enumeration and matching
 * run off it. Relinking first changes asset directories, then updates the scene files, and an
 * entry counts as relinked only if at least one of its scene files was updated successfully. The
 * counts and AffectedExternalFiles fill in while the returned task runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal sealed class ExternalFilesSearchAction : IExternalFilesAction
    {
        /// <summary>
        /// Per-run search state wrapped around one external file; both flags start false and are
        /// only set inside dispatcher work items.
        /// </summary>
        private sealed class SearchEntry
        {
            public readonly ExternalFileViewModel File;
            public bool             IsRelinked;
            /// <summary>
            /// Set by the first hit outside the file's own directory; that hit fixes
            /// FoundInDirectoryFullPath, and any later hit only adds an extra candidate directory.
            /// </summary>
            public bool             WasMatched;

            public SearchEntry(ExternalFileViewModel file)
            {
                File = file;
            }
        }

        private readonly IFileSystem                          mFileSystem;
        private readonly IDispatcherService                   mDispatcher;
        private readonly IExternalFilesUpdater                mExternalFilesUpdater;
        private          CancellationToken                    mCancellationToken;
        private          SearchOption                         mDirectoriesSearchOption;
        /// <summary>
        /// Files with at least one successful scene update after relinking; because it is a set,
        /// repeated adds of the same file count once in RelinkedFilesCount.
        /// </summary>
        private readonly HashSet<ExternalFileViewModel>       mRelinkedFiles;
        /// <summary>
        /// Union of relinked and matched files, refilled after every directory; the set absorbs the
        /// duplicates from those repeated AddRange calls.
        /// </summary>
        private readonly HashSet<ExternalFileViewModel>       mAffectedExternalFiles;

        /// <summary>
        /// Raised for each enumerated file lying in an entry's own directory, and for each entry
        /// the first time it is matched in another directory.
        /// </summary>
        public int FoundFilesCount
        {
            get;
            private set;
        }

        public int RelinkedFilesCount
        {
            get
            {
                return mRelinkedFiles.Count;
            }
        }
        
        public FilesSearchConfiguration Configuration
        {
            get;
            private set;
        }

        public IEnumerable<ExternalFileViewModel> AffectedExternalFiles
        {
            get
            {
                return mAffectedExternalFiles;
            }
        }

        public ExternalFilesSearchAction(IFileSystem                 fileSystem,
                                         IDispatcherService          dispatcher,
                                         IExternalFilesUpdater       externalFilesUpdater,
                                         FilesSearchConfiguration    configuration,
                                         CancellationToken           cancellationToken)
        {
            Configuration = configuration;
            
            mFileSystem = fileSystem;
            
            mDispatcher = dispatcher;
            
            mExternalFilesUpdater = externalFilesUpdater;

            mCancellationToken = cancellationToken;
            
            mRelinkedFiles = new HashSet<ExternalFileViewModel>();
            
            mAffectedExternalFiles = new HashSet<ExternalFileViewModel>();

            // Decided once, so every directory in the run is searched to the same depth.
            mDirectoriesSearchOption = Configuration.SearchInSubfolders ? SearchOption.AllDirectories
                                                                        : SearchOption.TopDirectoryOnly;
        }

        public Task ExecuteAsync()
        {
            // Passing the token to Task.Run also lets the run be cancelled before the work starts.
            return Task.Run(async () =>
                                {
                                    // Pairs with no files are skipped, so none of their
                                    // directories is enumerated.
                                    foreach (var pair in Configuration.DirectoriesFilesPairs.Where(p => p.Files.Any()))
                                    {
                                        // Files sharing a name, ignoring case, share one list, so
                                        // a single file on disk can match several entries; the
                                        // dictionary is rebuilt for each pair because
                                        // UseFirstFoundPaths removes names from it.
                                        var searchEntries = pair.Files
                                                                .Select(f => new SearchEntry(f))
                                                                .ToDictionaryOfList(e => e.File.FileName.Value,
                                                                                    StringComparer.OrdinalIgnoreCase);
                                            
                                        mCancellationToken.ThrowIfCancellationRequested();
                                            
                                        foreach (var directoryPath in pair.DirectoryPaths)
                                        {
                                            mCancellationToken.ThrowIfCancellationRequested();

                                            // Entries keep their match state across the pair's
                                            // directories, so a later directory only adds extra
                                            // candidate locations for names already matched.
                                            await SearchExternalFilesInDirectoryAsync(directoryPath,
                                                                                      searchEntries)
                                                  .ConfigureAwait(false);

                                            var affectedExternalFiles = searchEntries.SelectMany(kvp => kvp.Value)
                                                                              .Where(e => e.WasMatched)
                                                                              .Select(e => e.File);

                                            mAffectedExternalFiles.AddRange(mRelinkedFiles);
                                            mAffectedExternalFiles.AddRange(affectedExternalFiles);
                                        }
                                    }
                                },
                                mCancellationToken);
        }

        private Task SearchExternalFilesInDirectoryAsync(DirectoryPath directoryPath, Dictionary<string, List<SearchEntry>> searchEntries)
        {
            // Each enumerated file is matched in the callback, and the callback's return value
            // tells the enumeration whether to go on.
            return mFileSystem.SafelyEnumerateFilesAsync(
                                    directoryPath.FullPath,
                                    mDirectoriesSearchOption,
                                    async fileInfo =>
                                          {
                                              mCancellationToken.ThrowIfCancellationRequested();

                                              try
                                              {
                                                  await MatchEntriesToFileAsync(fileInfo, searchEntries).ConfigureAwait(false);
                                              }
                                              catch (OperationCanceledException)
                                              {
                                                  throw;
                                              }
                                              catch (Exception ex)
                                              {
                                                  Log.Debug(ex,
                                                            "Error while matching external files to {0}",
                                                            fileInfo.FullName);
                                              }

                                              // The dictionary only empties once
                                              // UseFirstFoundPaths has removed every name, so
                                              // nothing is left to find and the enumeration stops
                                              // early.
                                              return searchEntries.Any() ? EnumerationAction.Continue
                                                                         : EnumerationAction.Stop;
                                          });
        }

        private async Task MatchEntriesToFileAsync(IFileInfo             fileInfo,
                                                   Dictionary<string, List<SearchEntry>> searchEntries)
        {
            List<SearchEntry> entries = null;
            
            // The dictionary's case-insensitive comparer lets Texture.PNG on disk match an entry
            // named texture.png.
            if (searchEntries.TryGetValue(fileInfo.Name, out entries))
            {
                if (Configuration.UseFirstFoundPaths)
                {
                    // Removing the name at its first hit makes later files with that name, in this
                    // or any other directory of the pair, go unmatched.
                    searchEntries.Remove(fileInfo.Name);
                }
                
                var entriesToMatch = new List<SearchEntry>();
                
                foreach (var entry in entries)
                {
                    // An entry found in the directory it already references needs no new location,
                    // so it is left out of matching and relinking.
                    if (entry.File.DirectoryFullPath.Equals(fileInfo.DirectoryName))
                    {
                        // This file is used in scene file, update FoundFilesCount
                        ++FoundFilesCount;
                    }
                    else
                    {
                        entriesToMatch.Add(entry);
                    }
                }
                
                if (entriesToMatch.Any())
                {
                    await UpdateMatchedEntriesAsync(fileInfo, entriesToMatch).ConfigureAwait(false);

                    if (Configuration.RelinkDiscoveredFiles)
                    {
                        // Only entries not yet relinked and whose first match is this directory
                        // qualify; an entry first matched in A and now seen in B has only gained B
                        // as an extra candidate.
                        var entiesToRelink = entriesToMatch.Where(e => !e.IsRelinked && e.File.FoundInDirectoryFullPath.Equals(fileInfo.DirectoryName)).ToArray();

                        await RelinkFilesAsync(entiesToRelink).ConfigureAwait(false);
                    }
                }
            }
        }

        private Task UpdateMatchedEntriesAsync(IFileInfo                     fileInfo,
                                               List<SearchEntry>             entries)
        {
            // Example: texture.png first seen in D:\A gets FoundInDirectoryFullPath D:\A and an
            // emptied list of extra directories; a later hit in D:\B adds D:\B to that list and
            // leaves D:\A in place.
            return mDispatcher.SendWorkAsync(() =>
                                             {
                                                 foreach (var entry in entries)
                                                 {
                                                     if (entry.WasMatched)
                                                     {
                                                         entry.File.AddFoundInDirectory(fileInfo.DirectoryName.ToDirectoryPath());
                                                     }
                                                     else
                                                     {
                                                         entry.WasMatched                         = true;
                                                         entry.File.FoundInDirectoryFullPath      = fileInfo.DirectoryName.ToDirectoryPath();
                                                         entry.File.ClearFoundInDirectories();
                                                         ++FoundFilesCount;
                                                     }
                                                 }
                                             },
                                             DispatcherPriority.Background);
        }

        private async Task RelinkFilesAsync(SearchEntry[] entiesToRelink)
        {
            await mDispatcher.SendWorkAsync(() =>
                                            {
                                                foreach (var entry in entiesToRelink)
                                                {
                                                    // Points each file's asset at the directory where it
                                                    // was first found.
                                                    entry.File.SetAssetDirectoryPath(entry.File.FoundInDirectoryFullPath);
                                                }

                                            },
                                            DispatcherPriority.Background).ConfigureAwait(false);

            // Scene files are rewritten only after the asset paths were changed on the dispatcher.
            var updateAssetsResult = await mExternalFilesUpdater.UpdateAssetsInMaxFilesAsync(entiesToRelink.Select(e => e.File)).ConfigureAwait(false);

            // Containing paths of the scene files whose update succeeded; failed results are
            // dropped here.
            var successfullyUpdatedPaths = updateAssetsResult.Where(r => r.IsSuccessful)
                                                             .ToHashSet(r => r.MaxFileAssets.ContainigFilePath);

            if (successfullyUpdatedPaths.Any())
            {
                // An entry counts as relinked when any of its assets sits in a successfully
                // updated scene file; entries whose scene files all failed keep their found
                // directory and stay unrelinked.
                var successfullyRelinkedEntries = entiesToRelink.Where(r => r.File.Assets.Any(a => successfullyUpdatedPaths.Contains(a.ContainigFilePath)))
                                                                .ToArray();

                await mDispatcher.SendWorkAsync(() =>
                                                {
                                                    foreach (var entry in successfullyRelinkedEntries)
                                                    {
                                                        // Emptying the found directory shows the asset now
                                                        // points there, and IsRelinked keeps the entry out
                                                        // of later relink batches.
                                                        entry.File.FoundInDirectoryFullPath      = DirectoryPath.Empty;
                                                        entry.IsRelinked                         = true;
                                                    }

                                                },
                                                DispatcherPriority.Background).ConfigureAwait(false);

                // Runs after the dispatcher work has finished and is what RelinkedFilesCount
                // reports.
                mRelinkedFiles.AddRange(successfullyRelinkedEntries.Select(e => e.File));
            }
        }
    }
}
