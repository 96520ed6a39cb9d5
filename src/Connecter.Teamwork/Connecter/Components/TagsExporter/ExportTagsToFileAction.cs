/*
 * Writes a tag hierarchy, with the files tagged by each tag, into an XML file. ExecuteAsync runs
 * on a pool thread: it totals tags and tagged files, opens or recreates the target document,
 * clears its root, walks the tags depth-first building one Tag element per tag and one File
 * element per tagged item, then saves. One status object is updated throughout and passed to the
 * report callback before each tag and each file. The token is checked at every tag and file;
 * cancelling skips the final save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.TagsExporter
{
    class ExportTagsToFileAction
    {
        /// <summary>
        /// Element and attribute names of the output; the File attributes are named inline in
        /// CreateNodeForItemAsync.
        /// </summary>
        const string mRootTagsNodeName = "Tags";
        const string mTagNodeName = "Tag";
        const string mTagNameAttributeName = "Name";
        const string mItemNodeName = "File";

        readonly IFileSystem mFileSystem;
        readonly IItemsManager mItemsManager;
        readonly Action<IExportTagsActionProcessingStatus> mReportStatus;
        readonly ExportTagsActionProcessingStatus mProcessingStatus;

        readonly FilePath mFilePath;
        readonly IEnumerable<ITag> mRootTags;
        readonly CancellationToken mCancellationToken;

        public IExportTagsActionProcessingStatus ProcessingStatus => mProcessingStatus;

        public ExportTagsToFileAction(IFileSystem fileSystem, IItemsManager itemsManager, ExportTagsActionParams prms, Action<IExportTagsActionProcessingStatus> reportStatus)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mReportStatus = reportStatus;

            mFilePath = prms.FilePath;
            mRootTags = prms.RootTags;
            mCancellationToken = prms.CancellationToken;

            mProcessingStatus = new ExportTagsActionProcessingStatus();
        }

        public Task ExecuteAsync()
        {
            return Task.Run(async () =>
                {
                    // Totals are taken before the walk so progress has a fixed denominator; items
                    // are counted per tag, so a file under two tags counts twice, as
                    // CurrentItemsCount also does.
                    mProcessingStatus.AllTagsCount = mRootTags.DescendantsAndSelf().Count();
                    mProcessingStatus.AllItemsCount = mRootTags.DescendantsAndSelf().SelectMany(t => t.GetTaggedItems()).Count();

                    mProcessingStatus.ProcessingStarted();
                    try
                    {
                        var doc = OpenDoc();
                        var root = doc.Root;

                        // Old content under the root is dropped, so each export replaces the
                        // previous one rather than appending.
                        root.RemoveNodes();
                        await AddTagsAsync(mRootTags, root).ConfigureAwait(false);

                        doc.Save(mFilePath.FullPath);
                    }
                    finally
                    {
                        // Stops the timer even when cancellation or an I/O error ends the run.
                        mProcessingStatus.ProcesssingStopped();
                    }
                });
        }

        async Task AddTagsAsync(IEnumerable<ITag> tags, XElement parent)
        {
            // Preorder walk: a tag is counted and reported before its files and its children, e.g.
            // A with child B reports A, A's files, then B.
            foreach (var tag in tags)
            {  
                mCancellationToken.ThrowIfCancellationRequested();
                mProcessingStatus.CurrentTagsCount++;

                ReportStatus();

                var tagNode = new XElement(mTagNodeName);
                tagNode.SetAttributeValue(mTagNameAttributeName, tag.Name);
                await AddItemsAsync(tagNode, tag).ConfigureAwait(false);
                // Inside each Tag element, the File elements come first and the child Tag elements
                // follow.
                parent.Add(tagNode);

                await AddTagsAsync(tag.Children, tagNode).ConfigureAwait(false);
            }
        }

        async Task AddItemsAsync(XElement tagNode, ITag tag)
        {
            foreach (var item in tag.GetTaggedItems())
            {
                mCancellationToken.ThrowIfCancellationRequested();
                mProcessingStatus.CurrentItemsCount++;

                ReportStatus();

                var itemNode = await CreateNodeForItemAsync(item).ConfigureAwait(false);
                tagNode.Add(itemNode);
            }
        }

        async Task<XElement> CreateNodeForItemAsync(IBaseItem item)
        {
            var itemNode = new XElement(mItemNodeName);
            itemNode.SetAttributeValue("FileName", item.FileName);
            itemNode.SetAttributeValue("Created", FormatDateTime(item.FileDescription.CreationTime));
            itemNode.SetAttributeValue("Modified", FormatDateTime(item.FileDescription.LastWriteTime));
            itemNode.SetAttributeValue("Size", item.FileDescription.Size);
            itemNode.SetAttributeValue("Location", item.DirectoryPath);

            // Refreshes format data so the Renderer attribute can be filled; cancellation
            // propagates and stops the export, while any other failure is ignored and the item
            // keeps the data it already had.
            try
            {
                await mItemsManager.UpdateFileFormatDataAsync(item, mCancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            if (item.FileFormatData.ContainsProperty(ModelFileFormatDataProperties.Renderer))
            {
                var renderer = item.FileFormatData.GetPropertyValue<RendererInfo>(ModelFileFormatDataProperties.Renderer);
                itemNode.SetAttributeValue("Renderer", renderer.Name);
            }
            itemNode.SetAttributeValue("Description", item.Description);

            return itemNode;
        }

        string FormatDateTime(DateTime dateTime)
        {
            // Month first, 24-hour time, no seconds; '/' becomes the current culture's date
            // separator.
            return dateTime.ToString("MM/dd/yyyy HH:mm");
        }

        /// <summary>
        /// Creates a minimal document when the file is missing; on XmlException it logs, deletes,
        /// recreates and loads once more, and a second failure propagates.
        /// </summary>
        XDocument OpenDoc()
        {
            if (!mFileSystem.FileExists(mFilePath))
            {
                CraeteTagsDoc();
            }

            try
            {
                return LoadDoc();
            }
            catch (System.Xml.XmlException e)
            {
                Log.Error(e, "Error while trying to open categories doc. Will recreate it");

                mFileSystem.DeleteFile(mFilePath);
                CraeteTagsDoc();
            }

            return LoadDoc();
        }

        XDocument LoadDoc()
        {
            // DTDs are skipped, no external resources are resolved and whitespace-only nodes are
            // dropped.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            using (var reader = XmlReader.Create(mFilePath.FullPath, settings))
            {
                return XDocument.Load(reader);
            }
        }

        void CraeteTagsDoc()
        {
            var contents = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\" ?><{0}></{0}>", mRootTagsNodeName);
            mFileSystem.CreateFile(mFilePath, Encoding.ASCII.GetBytes(contents));
        }

        void ReportStatus()
        {
            try
            {
                // Runs on the worker thread with the same live status object each time; a null
                // callback is skipped and its exceptions are swallowed, so reporting cannot end
                // the export.
                mReportStatus?.Invoke(mProcessingStatus);
            }
            catch (Exception)
            {
            }
        }
    }
}
