/*
 * Extension methods that answer questions about an IBaseItem by reading only its Extension,
 * FileName, MainImagePreview, image previews and version list. File-type tests either compare
 * Extension with a literal such as ".max" or call a helper on the extension value, so their case
 * handling depends on that value's Equals and helper methods. Preview helpers treat native and
 * custom previews alike by reading each preview's FilePath. Version helpers call GetVersions
 * afresh on every call and fall back to null, 0 or -1 when nothing matches, and no state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.IO;

namespace Connecter
{
    public static class IBaseItemExtensions
    {
        public static string FilenameWithoutExtension(this IBaseItem item)
        {
            return item.FileName.NameWithoutExtension;
        }

        public static bool IsMaxFile(this IBaseItem item)
        {
            return item.Extension.Equals(".max");
        }

        public static bool IsMatFile(this IBaseItem item)
        {
            return item.Extension.Equals(".mat");
        }

        public static bool IsC4DFile(this IBaseItem item)
        {
            return item.Extension.Equals(".c4d");
        }

        public static bool IsDWGFile(this IBaseItem item)
        {
            return item.Extension.IsDWG();
        }

        public static bool IsDXFFile(this IBaseItem item)
        {
            return item.Extension.IsDXF();
        }

        public static bool IsSKPFile(this IBaseItem item)
        {
            return item.Extension.IsSKP();
        }

        public static bool IsBlendFile(this IBaseItem item)
        {
            return item.Extension.Equals(".blend");
        }

        public static bool IsRFAFile(this IBaseItem item)
        {
            return item.Extension.IsRFA();
        }

        public static bool IsRVTFile(this IBaseItem item)
        {
            return item.Extension.IsRVT();
        }

        /// <summary>
        /// True when either the RFA test or the RVT test passes; IsSupportedByRevit below performs
        /// the same pair of tests.
        /// </summary>
        public static bool IsRfaOrRvtFile(this IBaseItem item)
        {
            return item.IsRFAFile() || item.IsRVTFile();
        }

        public static bool IsUassetFile(this IBaseItem item)
        {
            return item.Extension.IsUasset();
        }

        public static bool IsCuapFile(this IBaseItem item)
        {
            return item.Extension.IsCuap();
        }

        public static bool IsSbsarFile(this IBaseItem item)
        {
            return item.Extension.IsSBSAR();
        }

        public static bool IsZipFile(this IBaseItem item)
        {
            return item.Extension.IsZip();
        }

        public static bool Is3mfFile(this IBaseItem item)
        {
            return item.Extension.Is3mf();
        }

        /// <summary>
        /// Tells you if the file represents an item type that the revit client can fetch for replacement or load
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool IsSupportedByRevit(this IBaseItem item)
        {
            return item.IsRFAFile() || item.IsRVTFile();
        }

        public static bool HasSameExtensionAs(this IBaseItem item, IBaseItem other)
        {
            // Uses the == operator of the extension type, while the string overload of
            // HasExtension below goes through Equals instead.
            return item.Extension == other.Extension;
        }

        public static bool HasExtension(this IBaseItem item, string ext)
        {
            return item.Extension.Equals(ext);
        }

        public static bool HasExtension(this IBaseItem item, FileExtension ext)
        {
            return item.Extension == ext;
        }

        public static ICustomImagePreview GetFirstCustomPreview(this IBaseItem item)
        {
            // Filters all image previews down to custom ones and returns the first in the order
            // GetImagePreviews yields them, or null when there is none.
            return item.GetImagePreviews().OfType<ICustomImagePreview>().FirstOrDefault();
        }

        public static IEnumerable<ICustomImagePreview> GetCustomImagePreviews(this IBaseItem item)
        {
            // ToArray materializes the filtered previews, so enumerating the result later does not
            // call GetImagePreviews again.
            return item.GetImagePreviews().OfType<ICustomImagePreview>().ToArray();
        }

        public static bool IsMainPreviewGif(this IBaseItem item)
        {
            // A main preview that is null or of neither native nor custom type yields false; the
            // native check runs first, so an object that is both is judged by its native FilePath.
            var pr = item.MainImagePreview;
            if (pr is INativeImagePreview) {
                var npr = (INativeImagePreview)pr;
                return npr.FilePath.FileExtension.IsGIF();
            } else if (pr is ICustomImagePreview) {
                var cpr = (ICustomImagePreview)pr;
                return cpr.FilePath.FileExtension.IsGIF();
            }
            return false;
        }

        public static Uri TryGetMainPreviewPathAsUri(this IBaseItem item)
        {
            // Builds the Uri from the preview file's FullPath and returns null only when the main
            // preview is null or neither native nor custom.
            var pr = item.MainImagePreview;
            if (pr is INativeImagePreview) {
                var npr = (INativeImagePreview)pr;
                return new Uri(npr.FilePath.FullPath);
            } else if (pr is ICustomImagePreview) {
                var cpr = (ICustomImagePreview)pr;
                return new Uri(cpr.FilePath.FullPath);
            }
            return null;
        }

        public static Uri TryGetMainPreviewGifUri(this IBaseItem item)
        {
            // Same type dispatch as IsMainPreviewGif, but it returns the file's Uri instead of
            // true, and null when the preview is missing or its file is not a GIF.
            var pr = item.MainImagePreview;
            if (pr is INativeImagePreview) {
                var npr = (INativeImagePreview)pr;
                if (npr.FilePath.FileExtension.IsGIF()) {
                    return new Uri(npr.FilePath.FullPath);
                }
            } else if (pr is ICustomImagePreview) {
                var cpr = (ICustomImagePreview)pr;
                if (cpr.FilePath.FileExtension.IsGIF()) {
                    return new Uri(cpr.FilePath.FullPath);
                }
            }
            return null;
        }

        public static IVersionDetails GetLastVersion(this IBaseItem item)
        {
            // Takes the last element in the order GetVersions yields, which can differ from the
            // highest VersionNumber that GetLastVersionNumber returns.
            return item.GetVersions().LastOrDefault();
        }

        public static IVersionDetails GetVersionByNumber(this IBaseItem item, int number)
        {
            // Returns the first version whose VersionNumber equals number, or null; when numbers
            // repeat, the earlier version wins.
            return item.GetVersions().FirstOrDefault(v => v.VersionNumber == number);
        }

        public static bool HasVersions(this IBaseItem item)
        {
            return item.GetVersions().Any();
        }

        public static int GetLastVersionNumber(this IBaseItem item)
        {
            // 0 is the result for an item with no versions, so GetNextVersionNumber then starts at
            // 1.
            var lastVersionNumber = 0;

            var versions = item.GetVersions();
            // The Any check is needed because Max over an empty sequence of ints throws
            // InvalidOperationException; versions numbered 1, 2 and 5 give 5, even when 5 is not
            // last in the list.
            if (versions.Any()) {
                lastVersionNumber = versions.Max(r => r.VersionNumber);
            }

            return lastVersionNumber;
        }

        public static int GetNextVersionNumber(this IBaseItem item)
        {
            // Example: a highest existing number of 5 gives 6, and an item with no versions gives
            // 1.
            return GetLastVersionNumber(item) + 1;
        }

        public static int GetVersionNumberByGuid(this IBaseItem item, Guid versionGuid)
        {
            var version = item.GetVersions().FirstOrDefault(v => v.Guid == versionGuid);
            // Returns the number of the first version carrying versionGuid; -1 means no version
            // matched, so callers must test for it before using the value as a version number.
            if (version != null) {
                return version.VersionNumber;
            }

            return -1;
        }

        public static void OnLastVersion(this IBaseItem item, Action<IVersionDetails> action)
        {
            // action runs at most once and is skipped entirely when the item has no versions.
            var lastVer = item.GetLastVersion();
            if (lastVer != null) {
                action(lastVer);
            }
        }
    }
}
