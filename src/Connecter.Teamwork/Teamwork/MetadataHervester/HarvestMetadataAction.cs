/*
 * Asks the user for harvest settings, then walks the files of each root repository and queues
 * those whose extension is among the chosen formats into a blocking collection. A set of consumer
 * tasks, sized by the chosen resource usage, drains the collection and runs a per-file metadata
 * action under a shared semaphore; each action adds results to one concurrent bag. Once
 * enumeration ends and all consumers finish, every registered metadata processor gets three passes
 * over that bag: start, process and end. Progress text is written to the background process
 * reporter after each file and once more at the end, and the final status records finished,
 * stopped or errored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Teamwork.MetadataHervester
{
    /// <summary>
    /// One instance serves one harvest run: the settings fields, counters and result bag are filled
    /// during the run and never cleared.
    /// </summary>
    internal class HarvestMetadataAction
        {
            private readonly IFileSystem mFileSystem;
            private readonly ISettingsDialog mSettingsDialog;
            private readonly ISettingsManager mSettingsManager;
            private readonly IItemTypeSystem mItemTypeSystem;
            private readonly IMaxFilesManager mMaxFilesManager;
            private readonly IMatFilesManager mMatFilesManager;
            private readonly IMaxAssetsManager mMaxAssetsManager;
            private readonly IVideoFilesManager mVideoFilesManager;
            private readonly IAudioFilesManager mAudioFilesManager;
            private readonly IImageFilesManager mImageFilesManager;
            private readonly IRevitFilesReader mRevitFilesReader;
            private readonly IRevitFamiliesManager mRevitFamiliesManager;
            private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
            private readonly IEnumerable<IAssetMetadataProcessor> mProcessors;
            private readonly IAssetMetadataStorage mStorage;
            private readonly IUAssetsPackagesService mUAssetsPackagesService;
            private readonly IPreviewsGenerator mPreviewsGenerator;
            private readonly IPreviewsStorage mPreviewsStorage;
            private readonly IC4dFilesManager mC4DFilesManager;
            private readonly BackgroundProcessReporter mBackgroundProcessReporter;
            /// <summary>
            /// Filled from the dialog; a file is queued only when its extension is in this set.
            /// </summary>
            private readonly HashSet<FileExtension> mFileExtensionsToInclude = new HashSet<FileExtension>();
            private readonly CancellationToken mCancellation;
            private readonly Stopwatch mStopwatch = new Stopwatch();
            /// <summary>
            /// Passed to every per-file action; set only from the dialog.
            /// </summary>
            private bool mRefreshMetadataForAllFiles;
            private bool mIncludePreviews;
            /// <summary>
            /// Created with one free slot because the concurrency count is 1 at construction;
            /// SetFieldsFromSettings releases the extra slots later.
            /// </summary>
            private readonly SemaphoreSlim mOperationsSemaphor;
            /// <summary>
            /// Holds every directory that contained an enumerated file, whatever its extension;
            /// being a set, each folder counts once.
            /// </summary>
            private readonly HashSet<DirectoryPath> mProcessedFolders = new HashSet<DirectoryPath>();
            /// <summary>
            /// Raised with Interlocked by concurrent consumers and read by ReportProgress for the
            /// progress text.
            /// </summary>
            private volatile int mAssetsCount;
            /// <summary>
            /// Shared by all per-file actions, which add into it, and handed whole to each
            /// processor once harvesting ends.
            /// </summary>
            private readonly ConcurrentBag<AssetMetadataData> mMetadataList = new ConcurrentBag<AssetMetadataData>();
            /// <summary>
            /// Decides both the number of consumer tasks and the semaphore's slot count; stays 1
            /// unless the settings change it.
            /// </summary>
            private int mConcurrentProcessesCount = 1;

            public HarvestMetadataAction(IFileSystem fileSystem, 
                ISettingsDialog settingsDialog, 
                ISettingsManager settingsManager, 
                IItemTypeSystem itemTypeSystem,
                IMaxFilesManager maxFilesManager,
                IMatFilesManager matFilesManager,
                IMaxAssetsManager maxAssetsManager,
                IVideoFilesManager videoFilesManager,
                IAudioFilesManager audioFilesManager,
                IImageFilesManager imageFilesManager,
                IAssetMetadataStorage assetMetadataStorage,
                IRevitFilesReader revitFilesReader,
                IRevitFamiliesManager revitFamiliesManager,
                IUAssetsPackagesService uAssetsPackagesService,
                IRootRepositoriesContainer rootRepositoriesContainer,
                IPreviewsGenerator previewsGenerator,
                IPreviewsStorage previewsStorage,
                IC4dFilesManager c4DFilesManager,
                BackgroundProcessReporter backgroundProcessesManager,
                IEnumerable<IAssetMetadataProcessor> processors,
                CancellationToken cancellation)
            {
                mFileSystem = fileSystem;
                mSettingsDialog = settingsDialog;
                mSettingsManager = settingsManager;
                mItemTypeSystem = itemTypeSystem;
                mMaxFilesManager = maxFilesManager;
                mMatFilesManager = matFilesManager;
                mMaxAssetsManager = maxAssetsManager;
                mStorage = assetMetadataStorage;
                mVideoFilesManager = videoFilesManager;
                mAudioFilesManager = audioFilesManager;
                mImageFilesManager = imageFilesManager;
                mRevitFilesReader = revitFilesReader;
                mRevitFamiliesManager = revitFamiliesManager;
                mRootRepositoriesContainer = rootRepositoriesContainer;
                mBackgroundProcessReporter = backgroundProcessesManager;
                mUAssetsPackagesService = uAssetsPackagesService;
                mProcessors = processors;
                mPreviewsGenerator = previewsGenerator;
                mPreviewsStorage = previewsStorage;
                mC4DFilesManager = c4DFilesManager;
                mOperationsSemaphor = new SemaphoreSlim(mConcurrentProcessesCount);
                mCancellation = cancellation;
            }

            /// <summary>
            /// Does nothing, and leaves the reporter's status alone, when the user cancels the
            /// settings dialog.
            /// </summary>
            public async Task ExecuteAsync()
            {
                if (await GatherSettingsFromUserAsync().ConfigureAwait(false))
                {
                    mStopwatch.Start();
                    mBackgroundProcessReporter.Message = string.Empty;
                    mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;

                    try
                    {
                        using (var collection = new BlockingCollection<IFileInfo>())
                        {
                            // Consumers start before enumeration so files are processed while the
                            // producer is still adding them.
                            var fileHarvestersTasks = StartFileHarvesters(collection);

                            await Task.Run(() => EnumerateFiles(collection), mCancellation).ConfigureAwait(false);

                            // Lets GetConsumingEnumerable end once the queue is empty; without it
                            // the consumers, and the WhenAll below, would wait forever.
                            collection.CompleteAdding();

                            await Task.WhenAll(fileHarvestersTasks).ConfigureAwait(false);

                            // Keeps a cancelled run from reaching the metadata processors and
                            // turns it into the Stopped status.
                            mCancellation.ThrowIfCancellationRequested();
                        }
                        await ProcessMetadataAsync().ConfigureAwait(false);

                        mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;
                    }
                    catch (OperationCanceledException)
                    {
                        mBackgroundProcessReporter.Status = BackgroundProcessStatus.Stopped;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while harvesting metadata");
                        mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
                    }
                    finally
                    {
                        mStopwatch.Stop();
                        // Runs on every exit path, so the final message shows the totals even
                        // after a stop or an error.
                        ReportProgress();
                    }
                }
            }

            private async Task<bool> GatherSettingsFromUserAsync()
            {
                var settings = new HarvestMetadataSetings(mItemTypeSystem);
                var result = await ShowSettingsDialogToUserAsync(settings).ConfigureAwait(false);
                if (result.UserChoice == DialogUserChoice.Cancel)
                {
                    return false;
                }

                // Settings are applied only after the user accepts the dialog.
                SetFieldsFromSettings(settings);
                
                return true;
            }

            private async Task<SettingsDialogResult> ShowSettingsDialogToUserAsync(HarvestMetadataSetings settings)
            {
                var dialogOptions = new SettingsDialogOptions("Harvest metadata settings", (IconID)"SettingsIconGeometry", settings)
                {
                    OKButtonCaption = "Start"
                };

                return await mSettingsDialog.ShowDialogAsync(dialogOptions).ConfigureAwait(false);
            }

            private void SetFieldsFromSettings(HarvestMetadataSetings settings)
            {
                mIncludePreviews = settings.IncludePreviews;
                mRefreshMetadataForAllFiles = settings.RefreshMetadataForAllFiles;
                // Extensions are added to the set, so a repeated format collapses into one entry.
                mFileExtensionsToInclude.AddRange(settings.FileFormats.GetActiveExtensions());

                // Example: on an 8-processor machine Mid gives 4 consumers and High gives 8. Any
                // other value keeps the current count.
                switch (settings.ResourceUsage)
                {
                    case HarvestMetadataResourceUsage.Low:
                        mConcurrentProcessesCount = 1;
                        break;

                    case HarvestMetadataResourceUsage.Mid:
                        mConcurrentProcessesCount = Environment.ProcessorCount / 2;
                        break;

                    case HarvestMetadataResourceUsage.High:
                        mConcurrentProcessesCount = Environment.ProcessorCount;
                        break;
                }

                // Assumes no slot is taken yet, so CurrentCount is still 1. Example: High on 8
                // processors gives 8 - 1 = 7 released slots, 8 in all; Low gives 0, so nothing is
                // released.
                var extraSlots = mConcurrentProcessesCount - mOperationsSemaphor.CurrentCount;
                if (extraSlots > 0)
                {
                    mOperationsSemaphor.Release(extraSlots);
                }
            }

            /// <summary>
            /// Starts one consumer per semaphore slot and returns their tasks so ExecuteAsync can
            /// await them all.
            /// </summary>
            private IEnumerable<Task> StartFileHarvesters(BlockingCollection<IFileInfo> files)
            {
                var tasks = new List<Task>();
                for (var i = 0; i < mConcurrentProcessesCount; i++)
                {
                    tasks.Add(Task.Run(() => AsyncFileProcessor(files), mCancellation));
                }

                return tasks;
            }

            /// <summary>
            /// Runs on a single task, the only producer for the queue. Adding with the token throws
            /// OperationCanceledException once the run is cancelled, which ends enumeration.
            /// </summary>
            private void EnumerateFiles(BlockingCollection<IFileInfo> files)
            {
                var rootRepositories = mRootRepositoriesContainer.ToArray();
                foreach(var repository in rootRepositories)
                {
                var fileFilter = FilesFilter.FromString(mItemTypeSystem.GlobalFileTypesList);
                mFileSystem.SafelyEnumerateFiles(repository.DirectoryPath.FullPath, fileFilter, new FilesFilter(), SearchOption.AllDirectories, fileInfo =>
                {
                    var filePath = fileInfo.FullName.ToFilePath();
                    // Folders are recorded before the extension check, so folders holding only
                    // excluded files still count.
                    mProcessedFolders.Add(filePath.DirectoryPath);

                    if (mFileExtensionsToInclude.Contains(filePath.FileExtension))
                    {
                        files.Add(fileInfo, mCancellation);
                    }
                });
            }
            }

            /// <summary>
            /// Each consumer takes files until the queue is both complete and empty.
            /// </summary>
            private async Task AsyncFileProcessor(BlockingCollection<IFileInfo> files)
            {
                try
                {
                    foreach (var fileInfo in files.GetConsumingEnumerable(mCancellation))
                    {
                        await ProcessFileAsync(fileInfo).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so WhenAll in ExecuteAsync sees the cancellation and the run ends
                    // as Stopped.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other error is logged and ends only this consumer; the others keep
                    // draining the queue.
                    Log.Error(ex, "Error while harvesting metadata in AsyncFileProcessor");
                }
            }

            private async Task ProcessFileAsync(IFileInfo fileInfo)
            {
                try
                {
                    // A slot is held for the whole per-file action, so at most the configured
                    // number of actions run at once.
                    using (await mOperationsSemaphor.AcquireSlotAsync(mCancellation).ConfigureAwait(false))
                    {                        
                        // Each file gets a new action, which shares the bag, the refresh and
                        // preview flags and the cancellation token with the others.
                        var action = new HarvestFileMetadataAction(mFileSystem, mSettingsManager, mMaxFilesManager,
                            mMatFilesManager, mMaxAssetsManager, mVideoFilesManager, mAudioFilesManager, mImageFilesManager, 
                            mRevitFilesReader, mRevitFamiliesManager, mStorage, mUAssetsPackagesService, mPreviewsGenerator, 
                            mPreviewsStorage, mC4DFilesManager, new HarvestFileMetadataActionParams(fileInfo, mMetadataList, mRefreshMetadataForAllFiles, mIncludePreviews, mCancellation));
                        await action.ExecuteAsync().ConfigureAwait(false);
                        
                        // The count rises only when the action finishes without throwing, so
                        // failed files are not counted.
                        Interlocked.Increment(ref mAssetsCount);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation passes up to the consumer loop; other errors are logged and
                    // that file is skipped.
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while harvesting metadata in ProcessFileAsync");

                }
                finally
                {
                    // Runs whether the file succeeded or failed, so the message follows every
                    // file.
                    ReportProgress();
                }
            }

            /// <summary>
            /// Runs the phases in order across all processors: every StartProcessingAsync, then
            /// every ProcessAsync with the full bag, then every EndProcessingAsync. An exception is
            /// swallowed per processor and per phase, so one failing processor stops neither the
            /// others nor its own later phases. The cancellation token is not checked here.
            /// </summary>
            private async Task ProcessMetadataAsync()
            {
                foreach(var processor in mProcessors)
                {
                    try
                    {
                        await processor.StartProcessingAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (var processor in mProcessors)
                {
                    try
                    {
                        await processor.ProcessAsync(mMetadataList).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (var processor in mProcessors)
                {
                    try
                    {
                        await processor.EndProcessingAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Reads the folder set, the asset counter and the stopwatch from whichever thread
            /// calls it. Example: 12 folders and 340 assets give "Processed folders 12, processed
            /// assets: 340, Elapsed time" followed by the formatted time.
            /// </summary>
            private void ReportProgress()
            {
                mBackgroundProcessReporter.Message = string.Format("Processed folders {0}, processed assets: {1}, Elapsed time {2}", 
                    mProcessedFolders.Count, 
                    mAssetsCount,
                    mStopwatch.Elapsed.ToConnecterTime());
            }
        }
}
