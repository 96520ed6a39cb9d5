/*
 * Builds a fresh full-text index for one processing run. StartProcessingAsync empties and
 * recreates the index directory and opens a LuceneSearchService. ProcessAsync turns each metadata
 * item into an IndexedItem and adds it to that service. EndProcessingAsync finalizes the index,
 * disposes the service and clears it. Calls must come in that order, because the service field is
 * null before start and after end.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.Items;
using sybelio.IO;
using Connecter.Model.Search;
using System.Collections.Immutable;
using Connecter.IO;
using System.Threading.Tasks;

namespace Connecter.Model
{
    class IndexedSearchProcessor
    {
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Set only between StartProcessingAsync and EndProcessingAsync.
        /// </summary>
        private LuceneSearchService mLuceneSearchService;

        public DirectoryPath IndexDirectoryPath { get; private set; }

        public IndexedSearchProcessor(IFileSystem fileSystem, DirectoryPath indexDirectoryPath)
        {
            mFileSystem = fileSystem;
            IndexDirectoryPath = indexDirectoryPath;
        }

        public async Task StartProcessingAsync()
        {
            // Deleting first discards any index already in the directory, so every run starts from
            // an empty index.
            mFileSystem.DeleteDirectory(IndexDirectoryPath);
            mFileSystem.CreateDirectoryIfNotExists(IndexDirectoryPath);
            mLuceneSearchService = new LuceneSearchService(IndexDirectoryPath);
            mLuceneSearchService.StartIndex();
        }

        public async Task ProcessAsync(IEnumerable<AssetMetadataData> metadataBatch)
        {
            foreach(var amd in metadataBatch)
            {
                // Items are indexed one at a time; an empty batch adds nothing.
                mLuceneSearchService.AddToIndex(CreateIndex(amd));
            }
        }

        public async Task EndProcessingAsync()
        {
            mLuceneSearchService.FinalizeIndex();
            mLuceneSearchService.Dispose();
            mLuceneSearchService = null;
        }

        private IndexedItem CreateIndex(AssetMetadataData assetMetadataData)
        {
            // The encoded full path is the item key. The file name is always indexed, and keywords
            // are added only for image metadata that has at least one keyword.
            IndexedItem indexedItem = new IndexedItem(assetMetadataData.FilePath.FullPathEnc);
            //Add the file name, because we want to be able to search for file names
            indexedItem.AddFileName(assetMetadataData.FilePath.FileName);
            if(assetMetadataData.IsImageMetadata)
            {
                var am = assetMetadataData.ImageAssetMetadata;
                if(am.ImageInfo.Keywords.Any())
                {
                    indexedItem.AddKeywords(am.ImageInfo.Keywords);
                }
            }
            return indexedItem;
        }

    }
}
