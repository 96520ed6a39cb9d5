/*
 * Reads, updates, removes and analyzes assets stored in Max-format files. Each request is routed
 * to one of two helpers, each built around its own reader, chosen by file extension. The read
 * methods first check that the file's content is on disk. They then report the outcome as a result
 * object instead of throwing. Update and removal publish MaxAssetsUpdated or MaxAssetsRemoved
 * events on MessageBus for the containers that succeeded.
 */
using Connecter.Common;
using Connecter.IO;
using Connecter.Model.Assets;
using Sybelio.FileFormats.Max;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    [Export(typeof(IMaxAssetsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    partial class MaxAssetsManager : IMaxAssetsManager
    {
        private readonly IFileSystem mFileSystem;
        private readonly IFileContentService mFileContentService;
        /// <summary>
        /// Order matters: GetHelperForExension takes the first helper that claims an extension, so
        /// the MaxFileReader helper wins if both claim the same one.
        /// </summary>
        private readonly ImmutableArray<MaxAssetsHelper> mMaxAssetsHelpers;

        public IEnumerable<FileExtension> SupportedExtensions { get; private set; }

        [ImportingConstructor]
        public MaxAssetsManager(IFileSystem fileSystem, IFileContentService fileContentService)
        {
            mFileSystem = fileSystem;
            mFileContentService = fileContentService;

            mMaxAssetsHelpers = ImmutableArray.Create(
                new MaxAssetsHelper(fileSystem, new MaxFileReader()),
                new MaxAssetsHelper(fileSystem, new MatFileReader()));

            // Flattened once and materialized as an array so later enumeration does not rerun the
            // query; duplicate extensions from the two helpers are kept.
            SupportedExtensions = mMaxAssetsHelpers.SelectMany(h => h.SupportedExtensions).ToArray();
        }

        public bool SupportsExtension(FileExtension extension)
        {
            // Uses the same test as GetHelperForExension, so true here means that lookup will not
            // throw NotSupportedException.
            return mMaxAssetsHelpers.Any(h => h.SupporsExtension(extension));
        }

        /// <summary>
        /// Runs on the thread pool; when content is not on disk it returns
        /// ContentNotAvailableOnDisk without touching any helper.
        /// </summary>
        public Task<GetMaxAssetsFromFileResult> GetAssetsFromFileAsync(FilePath filePath, CancellationToken cancellation)
        {
            return Task.Run(async () =>
            {
                bool isContetAvailable = await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false);
                if (!isContetAvailable)
                {
                    return GetMaxAssetsFromFileResult.ContentNotAvailableOnDisk(filePath);
                }

                try
                {
                    var helper = GetHelperForExension(filePath.FileExtension);
                    // The helper calls take no token, so cancellation is only observed between
                    // these steps.
                    cancellation.ThrowIfCancellationRequested();

                    var creationResults = helper.GetAssetsFromFile(filePath);
                    cancellation.ThrowIfCancellationRequested();

                    // Per-asset failures do not fail the file: each becomes an
                    // InvalidAssetMetadataInfo tagged with the file path, and the file still
                    // yields a Successful result.
                    var invalidAssetsMetadataInfo = creationResults.FailedResults.Select(r => new InvalidAssetMetadataInfo(filePath, r.AssetPath, r.Exception)).ToArray();
                    return GetMaxAssetsFromFileResult.Successful(filePath, creationResults.MaxAssets, invalidAssetsMetadataInfo);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so the returned task ends as canceled instead of being turned into
                    // a Failed result by the catch below.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other exception, including NotSupportedException for an unknown
                    // extension, becomes a Failed result for this file.
                    return GetMaxAssetsFromFileResult.Failed(filePath, ex);
                }
            }, cancellation);
        }

        public Task<GetMaxAssetsFromStreamResult> GetAssetsFromStreamAsync(Stream stream, FileExtension format, CancellationToken cancellation)
        {
            // Unlike the file variant there is no disk check and no OperationCanceledException
            // catch, so cancellation inside the try becomes a Failed result.
            return Task.Run(() =>
            {
                try
                {
                    var helper = GetHelperForExension(format);
                    cancellation.ThrowIfCancellationRequested();

                    // The stream is only read by the helper; it is not disposed here.
                    var assets = helper.GetAssetsFromStream(stream);
                    cancellation.ThrowIfCancellationRequested();

                    return GetMaxAssetsFromStreamResult.Successful(assets);
                }
                catch (Exception ex)
                {
                    return GetMaxAssetsFromStreamResult.Failed(ex);
                }

            }, cancellation);
        }

        /// <summary>
        /// Files are processed one after another, giving one result per file in input order.
        /// </summary>
        public Task<IEnumerable<GetMaxAssetsFromFileResult>> GetAssetsFromFilesAsync(IEnumerable<FilePath> filePaths, CancellationToken cancellation)
        {
            return Task.Run(async () =>
            {
                var results = new List<GetMaxAssetsFromFileResult>();

                foreach (var filePath in filePaths)
                {
                    // Outside the try, so cancellation between files aborts the whole call and
                    // discards the results gathered so far.
                    cancellation.ThrowIfCancellationRequested();

                    try
                    {
                        // Inside the try: if this throws OperationCanceledException, that file is
                        // recorded as Failed, and the check at the next iteration then ends the
                        // loop.
                        var isContetAvailable = await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false);
                        if (isContetAvailable)
                        {
                            var helper = GetHelperForExension(filePath.FileExtension);

                            var creationResults = helper.GetAssetsFromFile(filePath);

                            var invalidAssetsMetadataInfo = creationResults.FailedResults.Select(r => new InvalidAssetMetadataInfo(filePath, r.AssetPath, r.Exception)).ToArray();
                            results.Add(GetMaxAssetsFromFileResult.Successful(filePath, creationResults.MaxAssets, invalidAssetsMetadataInfo));
                        }
                        else
                        {
                            results.Add(GetMaxAssetsFromFileResult.ContentNotAvailableOnDisk(filePath));

                        }
                    }
                    catch (Exception ex)
                    {
                        results.Add(GetMaxAssetsFromFileResult.Failed(filePath, ex));
                    }
                }

                // The cast makes the lambda's return type match
                // Task<IEnumerable<GetMaxAssetsFromFileResult>>.
                return (IEnumerable<GetMaxAssetsFromFileResult>)results;

            }, cancellation);

        }

        public Task<IEnumerable<UpdateMaxAssetsResult>> UpdateAssetsInFilesAsync(IEnumerable<IMaxAssets> assetsCollection)
        {
            return Task.Run(() =>
            {
                // Only successful updates are returned, each also published as MaxAssetsUpdated, so
                // the caller cannot see which files failed to update.
                var results = UpdateAssets(assetsCollection, (r) => r.IsSuccessful);
                // PublishEventsAsync is not awaited, so the returned task completes without
                // waiting for publication.
                MessageBus.PublishEventsAsync(results.Select(r => new MaxAssetsUpdated(r.MaxFileAssets, r.AffectedAssetsMetadata)).ToArray());
                return results;
            });
        }

        public Task<IEnumerable<UpdateMaxAssetsResult>> RemoveAssetsFromFilesAsync(IEnumerable<IMaxAssetMetadata> assetsMetadata)
        {
            return Task.Run(() =>
            {
                var results = new List<UpdateMaxAssetsResult>();

                // Grouping by owning container rewrites each file once; for example, five metadata
                // from two files give two groups and two PerformUpdate calls.
                var byAssets = assetsMetadata.GroupBy(m => m.Assets);
                foreach (var assetsGroup in byAssets)
                {
                    // Both casts assume the concrete MaxAssets and MaxAssetMetadata types and run
                    // outside the try, so an InvalidCastException ends the whole call rather than
                    // adding a Failed entry.
                    var maxAssets = (MaxAssets)assetsGroup.Key;
                    var metadataToRemove = assetsGroup.ToList();
                    // The reader receives the underlying metadata objects, while the wrapper list
                    // is used for the in-memory removal and the result.
                    var assetsToRemove = metadataToRemove.Cast<MaxAssetMetadata>().Select(m => m.AssetMetadata).ToArray();

                    try
                    {
                        var helper = GetHelperForExension(maxAssets.ContainigFilePath.FileExtension);

                        // The file is changed first; if DeleteAssetsFromFile throws, the in-memory
                        // removal and the success entry are skipped. An exception escaping
                        // PerformUpdate is recorded as Failed, and the loop moves on to the next
                        // container.
                        helper.PerformUpdate(maxAssets,
                            (assetsReader) =>
                            {
                                assetsReader.DeleteAssetsFromFile(maxAssets.ContainigFilePath.FullPath, assetsToRemove);
                                maxAssets.Remove(metadataToRemove);
                                results.Add(UpdateMaxAssetsResult.Successful(maxAssets, metadataToRemove));

                                return true;
                            });
                    }
                    catch (Exception ex)
                    {
                        results.Add(UpdateMaxAssetsResult.Failed(maxAssets, ex));
                    }
                }

                // Failed entries are dropped here, so only successful removals are returned and
                // published.
                var successful = results.Where(r => r.IsSuccessful).ToArray();
                MessageBus.PublishEventsAsync(successful.Select(r => new MaxAssetsRemoved(r.MaxFileAssets, r.AffectedAssetsMetadata)).ToArray());
                return (IEnumerable<UpdateMaxAssetsResult>)successful;
            });
        }

        public async Task<AnalyzeMaxAssetsResult> AnalyzeMaxAssetsAsync(IEnumerable<IMaxAssetMetadata> assetsMetadata, CancellationToken cancellation)
        {
            // The cancellation token travels inside the action's parameters; no Task.Run wrapper
            // is used here.
            var action = new AnalyzeMaxAssetsAction(mFileSystem, new AnalyzeMaxAssetsActionParams(assetsMetadata, cancellation));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        private MaxAssetsHelper GetHelperForExension(FileExtension extension)
        {
            // First match wins; when no helper claims the extension, the thrown message includes
            // that extension.
            var helper = mMaxAssetsHelpers.FirstOrDefault(r => r.SupporsExtension(extension));
            if (helper == null)
            {
                throw new NotSupportedException(String.Format("Item with extension {0} is not supported", extension));
            }

            return helper;
        }
    }
}
