/*
 * Answers questions about what a user dropped onto the material builder: which files, directories
 * and archive entries are present and which of them the material visualizer can use as images,
 * materials, geometry or environment maps. Every property is recomputed on each read from the drop
 * list's current FilePaths, Directories and ArchiveEntries, and nothing is cached. The answers
 * therefore follow any change to the drop list, and each read runs the visualizer's Supports
 * checks again over the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Components.ModelsVisualizer;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.ViewModels.MaterialBuilder
{
    internal class MaterialBuilderDropListContent
    {
        private readonly IMaterialVisualizer mMaterialVisualizer;
        private readonly IDropList mDropList;

        public bool HasSupportedImageFiles => SupportedImageFiles.Any();
        public bool HasSupportedMaterialFiles => Files.Any(p => mMaterialVisualizer.SupportsMaterial(p));
        public bool HasSupportedGeometryFiles => Files.Any(p => mMaterialVisualizer.SupportsGeometry(p));
        public bool HasNonSupportedFiles => Files.Any(p => mMaterialVisualizer.IsFormatNotSupportedForAnything(p));
        public bool HasSupportedEnvironmentMapFiles => SupportedEnvironmentMapFiles.Any();
        public bool HasSupportedEnvironmentMapArchiveEntries => SupportedEnvironmentMapArchiveEntries.Any();

        /// <summary>
        /// When both files and directories are present, both HasOnlyFiles and HasOnlyDirectories
        /// are false, and HasFilesAndDirectories is true.
        /// </summary>
        public bool HasOnlyFiles => !HasFilesAndDirectories && Files.Any();
        public bool HasOnlyDirectories => !HasFilesAndDirectories && Directories.Any();
        public bool HasFilesAndDirectories => Files.Any() && Directories.Any();
        /// <summary>
        /// Requires at least one file, so an empty drop yields false even though the two counts (0
        /// and 0) would match.
        /// </summary>
        public bool HasOnlySupportedImageFiles => Files.Any() && SupportedImageFiles.Count() == Files.Count();
        public bool HasOnlySingleSupportedGeometryFile => HasOnlyFiles && Files.Count() == 1 && mMaterialVisualizer.SupportsGeometry(Files.First());
        public bool HasOnlySingleSupportedMaterialFile => HasOnlyFiles && Files.Count() == 1 && mMaterialVisualizer.SupportsMaterial(Files.First());
        /// <summary>
        /// With exactly one file, HasSupportedImageFiles is true only if that single file is a
        /// supported image.
        /// </summary>
        public bool HasOnlySingleSupportedImageFile => HasOnlyFiles && Files.Count() == 1 && HasSupportedImageFiles;
        /// <summary>
        /// Since HasFilesAndDirectories is false here, this is true only for exactly one directory
        /// and no files.
        /// </summary>
        public bool ContainsOnlySingleDirectory => !HasFilesAndDirectories && Directories.Count() == 1;
        public bool HasOnlySingleSupportedEnvironmentMapFile => HasOnlyFiles && Files.Count() == 1 && HasSupportedEnvironmentMapFiles;

        /// <summary>
        /// Only checks for null, so an archive list with no entries still counts as having archive
        /// entries.
        /// </summary>
        public bool HasArchiveEntries => ArchiveEntries != null;
        /// <summary>
        /// An archive list with no entries gives 0 == 0 and therefore true.
        /// </summary>
        public bool HasOnlySupportedImageArchiveEntries => HasArchiveEntries && SupportedImageArchiveEntries.Count() == ArchiveEntries.EntryPaths.Count();
        public bool HasOnlySingleSupportedMaterialArchiveEntries => HasArchiveEntries && ArchiveEntries.EntryPaths.Count() == 1 && mMaterialVisualizer.SupportsMaterial(ArchiveEntries.EntryPaths.First().FileExtension);
        public bool HasOnlySingleSupportedEnvironmentMapInArchiveEntries => HasArchiveEntries && ArchiveEntries.EntryPaths.Count() == 1 && HasSupportedEnvironmentMapArchiveEntries;

        public ArchiveEntriesList ArchiveEntries => mDropList.ArchiveEntries;
        public IEnumerable<FilePath> Files => mDropList.FilePaths;
        public IEnumerable<DirectoryPath> Directories => mDropList.Directories;
        public IEnumerable<FilePath> SupportedImageFiles => Files.Where(p => mMaterialVisualizer.SupportsImage(p));
        public IEnumerable<FilePath> SupportedMaterialFiles => Files.Where(p => mMaterialVisualizer.SupportsMaterial(p));
        public IEnumerable<FilePath> SupportedGeometrieFiles => Files.Where(p => mMaterialVisualizer.SupportsGeometry(p));
        /// <summary>
        /// Environment maps are classified by file extension, while the image, material and
        /// geometry filters pass the whole FilePath.
        /// </summary>
        public IEnumerable<FilePath> SupportedEnvironmentMapFiles => Files.Where(p => mMaterialVisualizer.SupportsEnvironmentMap(p.FileExtension));
        /// <summary>
        /// If ArchiveEntries is null, the null-conditional chain yields null and the result falls
        /// back to an empty sequence, so callers never receive null.
        /// </summary>
        public IEnumerable<ArchiveEntryPath> SupportedEnvironmentMapArchiveEntries => ArchiveEntries?.EntryPaths.Where(p => mMaterialVisualizer.SupportsEnvironmentMap(p.FileExtension)) ?? Enumerable.Empty<ArchiveEntryPath>();
        public IEnumerable<ArchiveEntryPath> SupportedImageArchiveEntries => ArchiveEntries?.EntryPaths.Where(p => mMaterialVisualizer.SupportsImage(p.FileExtension)) ?? Enumerable.Empty<ArchiveEntryPath>();

        public MaterialBuilderDropListContent(
            IMaterialVisualizer materialVisualizer,
            IDropList dropList)
        {
            mMaterialVisualizer = materialVisualizer;
            mDropList = dropList;
        }
    }
}
