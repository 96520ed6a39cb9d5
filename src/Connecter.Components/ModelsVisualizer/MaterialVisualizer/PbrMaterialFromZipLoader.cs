/*
 * Reads PBR texture candidates from the entries of a zip file, optionally narrowed to a given set
 * of entry paths. The archive and its backing stream are instance state: OnLoadStarted opens both,
 * GetCandidates and each candidate's delegate read from them, and OnLoadFinished disposes them.
 * GetCandidates therefore needs OnLoadStarted to have run first, because mZipArchive stays null
 * until then. Each entry's bytes are copied into memory only when its candidate delegate is
 * invoked, and that has to happen before OnLoadFinished closes the archive.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    class PbrMaterialFromZipLoader : PbrMaterialLoaderBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly PbrMaterialFromZipLoaderParams mParams;
        /// <summary>
        /// Opened by OnLoadStarted and closed by OnLoadFinished; it must outlive mZipArchive, which
        /// reads from it.
        /// </summary>
        private System.IO.Stream mFileStream;
        private ZipArchive mZipArchive;

        public PbrMaterialFromZipLoader(IFileSystem fileSystem, IPreviewsGenerator previewsGenerator, IDefaultTextureProvider defaultTextureProvider, PbrMaterialFromZipLoaderParams prms)
            : base(previewsGenerator, defaultTextureProvider, prms.LoadOptions, prms.Cancellation)
        {
            mFileSystem = fileSystem;
            mParams = prms;
        }

        protected override void OnLoadStarted()
        {
            base.OnLoadStarted();
            // The stream is opened before the archive is built on it. Read mode lets the archive
            // read the entries from the stream.
            mFileStream = mFileSystem.OpenFileStreamForReading(mParams.ZipFilePath);
            mZipArchive = new ZipArchive(mFileStream, ZipArchiveMode.Read);
        }

        protected override void OnLoadFinished(Connecter.Components.ModelsVisualizer.PBR.PbrMaterialLoadResult result)
        {
            base.OnLoadFinished(result);
            // The archive is disposed before the stream it reads from. Any exception, including a
            // null field when the start step failed, is absorbed so that the stream is still
            // disposed.
            try
            {
                mZipArchive.Dispose();
                mZipArchive = null;

            }
            catch (Exception){}

            try
            {
                mFileStream.Dispose();
                mFileStream = null;
            }
            catch (Exception) { }
        }

        protected override IEnumerable<PbrTextureCandidate> GetCandidates()
        {
            IEnumerable<ZipArchiveEntry> entries = mZipArchive.Entries;
            // An empty filter keeps every entry; otherwise an entry is kept when any requested
            // path matches its full name. A null filter would make Any throw.
            if(mParams.ArchiveEntryPaths.Any())
            {
                entries = entries.Where(e => mParams.ArchiveEntryPaths.Any(p => p.HasFullName(e.FullName)));
            }
            return entries.Select(e => CreateCandidate(e)).ToArray();
        }

        private PbrTextureCandidate CreateCandidate(ZipArchiveEntry entry)
        {
            // Only the entry's own name, without its folders, is used as the candidate name, and
            // its extension tells the bitmap decoder the format.
            var filePath = entry.Name.ToFileName();
            return new PbrTextureCandidate(filePath, () => { return TextureSource.FromBitmapData(GetBitmapData(entry), filePath.Extension); });            
        }


        /// <summary>
        /// Copies the whole entry into memory and returns the bytes. This runs each time a
        /// candidate's delegate is invoked.
        /// </summary>
        private byte[] GetBitmapData(ZipArchiveEntry entry)
        {
            byte[] data = null;
            using (var entyStream = entry.Open().ToMemoryStream())
            {
                data = entyStream.GetData();
            }
            return data;
        }
    }

    /// <summary>
    /// Immutable inputs for the zip loader; ArchiveEntryPaths narrows the entries, and an empty
    /// sequence means all entries.
    /// </summary>
    class PbrMaterialFromZipLoaderParams
    {
        public FilePath ZipFilePath { get; private set; }
        
        public IEnumerable<ArchiveEntryPath> ArchiveEntryPaths { get; private set; }

        public MaterialLoadOptions LoadOptions { get; private set; }

        public System.Threading.CancellationToken Cancellation { get; private set; }

        public PbrMaterialFromZipLoaderParams(FilePath zipFilePath, IEnumerable<ArchiveEntryPath> archiveEntryPaths, MaterialLoadOptions loadOptions, System.Threading.CancellationToken cancellation)
        {
            ZipFilePath = zipFilePath;
            ArchiveEntryPaths = archiveEntryPaths;
            LoadOptions = loadOptions;
            Cancellation = cancellation;
        }
    }
}
