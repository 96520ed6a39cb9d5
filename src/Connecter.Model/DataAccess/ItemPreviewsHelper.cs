/*
 * Tracks previews created and removed during one batch of unsaved changes and manages their
 * full-size image files in one directory. Add and ClonePreviewForItem register entities with the
 * provider and record where each image comes from, TransferImagePreviews writes those images into
 * the directory, and OnDeleted moves entries to the deleted list. The batch ends with
 * OnChangesSaved, which deletes files of deleted previews in the background, or
 * OnSavingChangesFailed, which removes files copied during the batch; both clear both lists.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

#endregion

namespace Connecter.DataAccess {
    public class ItemPreviewsHelper {
        readonly IItemPreviewsDataProviderHelperAdapter mProvider;
        readonly string mFullSizePreviewsDirectory;
        /// <summary>
        /// Entries for previews created since the last save or failed save; OnDeleted takes entries
        /// out of it.
        /// </summary>
        readonly List<PreviewSorageData> mAddedPreviews;
        readonly List<PreviewSorageData> mDeletedPreviews;

        public IEnumerable<PreviewSorageData> AddedPreviews {
            get {
                return this.mAddedPreviews;
            }
        }

        public IEnumerable<PreviewSorageData> DeletedPreviews {
            get {
                return this.mDeletedPreviews;
            }
        }

        public ItemPreviewsHelper(IItemPreviewsDataProviderHelperAdapter provider, string fullSizePreviewsDirectory) {
            this.mProvider = provider;
            this.mFullSizePreviewsDirectory = fullSizePreviewsDirectory;
            this.mAddedPreviews = new List<PreviewSorageData>();
            this.mDeletedPreviews = new List<PreviewSorageData>();
        }

        /// <summary>
        /// The clone's image is copied from the source preview's stored file in the directory; when
        /// the source image is not in the workspace the clone gets an empty name, so
        /// TransferImagePreviews skips it.
        /// </summary>
        public PreviewEntity ClonePreviewForItem(PreviewEntity sourcePreview) {
            var preview = sourcePreview.Clone();
            this.mProvider.Add(preview);
            this.mAddedPreviews.Add(new PreviewSorageData(preview, this.GetStoredFullSizePreviewFullPath(sourcePreview), null));
            if (sourcePreview.IsImageStoredInWorkspace()) {
                preview.LocalFileNameEnc = this.GenerateNewLocalFileNameEncForPreview(sourcePreview);
            } else {
                preview.LocalFileNameEnc = string.Empty;
            }
            return preview;
        }

        public PreviewEntity Add(PreviewData previewData, ImageStorageMode storageMode) {
            var preview = new PreviewEntity(GuidGenerator.NewGuid(), previewData.PreviewPath, previewData.Width, previewData.Height);
            this.mProvider.Add(preview);
            // LinkOnly previews get an empty file name, so no image is copied for them.
            if (storageMode == ImageStorageMode.LinkOnly) {
                preview.LocalFileNameEnc = string.Empty;
            } else {
                preview.LocalFileNameEnc = GenerateNewLocalFileNameEncForPreview(preview);
            }

            // The alternative path, when set, is used instead of the preview path, and bytes, when
            // given, are written instead of copying, though a source path is still needed for the
            // entry to be transferred.
            this.mAddedPreviews.Add(new PreviewSorageData(preview,
                                        IOExtensions.IsNullOrEmpty(previewData.AlternativeImageFilePath) ? previewData.PreviewPath : previewData.AlternativeImageFilePath,
                                        previewData.FullSizePreviewStorageData == null ? null : previewData.FullSizePreviewStorageData.ImageBytes));
            return preview;
        }

        public void TransferImagePreviews() {
            foreach (var previewData in this.mAddedPreviews) {
                // Each entry is transferred at most once, and only with a file name and a source
                // path; for the name abc.png the target is the previews directory plus abc.png.
                if (!previewData.IsStored && !StringUtil.IsNullOrEmpty(previewData.Preview.LocalFileNameEnc)
                        && !previewData.SourceFilePath.IsNullOrEmpty()) {

                    var preview = previewData.Preview;
                    var fullPath = Path.Combine(this.mFullSizePreviewsDirectory, preview.LocalFileNameEnc);
                    // An existing target file is not overwritten, yet the entry is marked stored
                    // either way, so OnSavingChangesFailed will delete it.
                    if (!File.Exists(fullPath)) {
                        if (previewData.PreviewBytes != null) {
                            File.WriteAllBytes(fullPath, previewData.PreviewBytes);
                        } else {
                            File.Copy(previewData.SourceFilePath.FullPath, fullPath);
                        }
                    }
                    previewData.IsStored = true;
                }
            }
        }

        /// <summary>
        /// A preview added in this batch moves from the added list to the deleted list; any other
        /// preview gets a new entry with no source, so its name is still deleted on save.
        /// </summary>
        public void OnDeleted(PreviewEntity preview) {
            var previewData = this.mAddedPreviews.FirstOrDefault(d => d.Preview == preview);
            if (previewData == null) {
                previewData = new PreviewSorageData(preview, null, null);
            } else {
                this.mAddedPreviews.Remove(previewData);
            }
            this.mDeletedPreviews.Add(previewData);
        }

        public void OnChangesSaved() {
            if (this.mDeletedPreviews.Any()) {
                //There might have been new previews added and then deleted
                //	We don't want to delete their files as it was never returned to the user.
                var addedPreviewsLocalFileNames = new HashSet<string>(this.mAddedPreviews.Select(d => d.Preview.LocalFileNameEnc));
                //Any other file names should be removed from disk
                var fileNamesToDelete = this.mDeletedPreviews.Where(d => !addedPreviewsLocalFileNames.Contains(d.Preview.LocalFileNameEnc)).Select(d => d.Preview.LocalFileNameEnc).ToArray();
                // The names are taken into an array before the lists are cleared, because deletion
                // runs later on a background task; for deleted names a and b with b still among
                // added previews, only a is deleted.
                this.DeleteFullSizeImages(fileNamesToDelete);
            }
            this.mAddedPreviews.Clear();
            this.mDeletedPreviews.Clear();
        }

        /// <summary>
        /// Only files marked stored by TransferImagePreviews are removed; files of deleted previews
        /// stay on disk.
        /// </summary>
        public void OnSavingChangesFailed() {
            this.DeleteCopiedFullSizeImages();
            this.mAddedPreviews.Clear();
            this.mDeletedPreviews.Clear();
        }

        /// <summary>
        /// A 32-hex-digit GUID plus the extension of the preview's original file name, then
        /// encoded; clones take the extension from their source preview.
        /// </summary>
        string GenerateNewLocalFileNameEncForPreview(PreviewEntity preview) {
            return FileSystemPathEncoder.EncodeFilePath(string.Format("{0}{1}", GuidGenerator.NewGuid().ToString("N"), FileExtension.FromPath(preview.OriginalFileName)));
        }

        FilePath GetStoredFullSizePreviewFullPath(PreviewEntity sourcePreview) {
            return FilePath.Create(Path.Combine(this.mFullSizePreviewsDirectory, sourcePreview.LocalFileNameEnc));
        }

        void DeleteCopiedFullSizeImages() {
            foreach (var entierPreview in this.mAddedPreviews) {
                if (entierPreview.IsStored) {
                    var path = Path.Combine(this.mFullSizePreviewsDirectory, entierPreview.Preview.LocalFileNameEnc);
                    File.Delete(path);
                    entierPreview.IsStored = false;
                }
            }
        }

        /// <summary>
        /// Returns before any file is deleted; each failure is logged and the loop goes on with the
        /// next name.
        /// </summary>
        void DeleteFullSizeImages(IEnumerable<string> previewLocalFileNamesEnc) {
            System.Threading.Tasks.Task.Run(() => {
                foreach (var localFileNameEnc in previewLocalFileNamesEnc) {
                    var path = Path.Combine(this.mFullSizePreviewsDirectory, localFileNameEnc);
                    try {
                        File.Delete(path);
                    } catch (Exception ex) {
                        Log.Error(ex, "Error while deleting {0}", path);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Bytes, when present, take precedence over SourceFilePath; IsStored is set by
    /// TransferImagePreviews and cleared when a failed save removes the file.
    /// </summary>
    public class PreviewSorageData {
        public PreviewEntity Preview { get; private set; }
        public FilePath SourceFilePath { get; set; }
        public bool IsStored { get; set; }
        public byte[] PreviewBytes { get; private set; }

        public PreviewSorageData(PreviewEntity preview, FilePath sourceFilePath, byte[] previewBytes) {
            this.Preview = preview;
            this.SourceFilePath = sourceFilePath;
            this.PreviewBytes = previewBytes;
        }
    }
}
