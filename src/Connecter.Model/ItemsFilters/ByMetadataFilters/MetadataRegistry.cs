/*
 * Keeps per-file media metadata (face count, resolution, video duration, aspect ratio, modified
 * date) in a SQLite database file, with each row keyed by the hash code of the file path rather
 * than by the path text. The static constructor replaces that file with a copy from an embedded
 * resource, so the stored data starts over each time the type is initialized in a process. The Add
 * methods insert rows and the TryGet methods read a single value back, returning a fallback when
 * nothing matches. Neither inserts nor ClearRegistry raise the change events; callers use
 * RaiseEvents to notify listeners once their writes are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Composition;
using Connecter.DataAccess;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    internal static class MetadataRegistry
    {
        #region Fields

        private const string DatabaseName = "MetadataFilters.dcdb";
        /// <summary>
        /// A static field initializer, so it runs before the static constructor body and is already
        /// set even if that body fails.
        /// </summary>
        public static ISQLiteUtil mSQLiteUtil = CompositionCore.Get<ISQLiteUtil>();
        /// <summary>
        /// Stays null when the static constructor catches an exception, and every later query then
        /// receives that null path.
        /// </summary>
        private static readonly string mDatabaseFullPath;

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters: create the directory, delete any old file, then write the resource
        /// bytes, so the database always starts from the packaged schema.
        /// </summary>
        static MetadataRegistry()
        {
            try
            {
                var fileSystem = CompositionCore.Get<IFileSystem>();
                var settings = CompositionCore.Get<ISettingsManager>();

                var databasePath = settings.GetComponentDirectory("MetadataFilters").GetFilePath(DatabaseName);
                fileSystem.CreateDirectoryIfNotExists(databasePath.DirectoryPath);
                fileSystem.DeleteFile(databasePath, false);
                fileSystem.WriteDataToFile(databasePath, Properties.Resources.MetadataFilters);

                mDatabaseFullPath = databasePath.FullPath;
            }
            catch (Exception ex)
            {
                // The exception is logged on a background task and not rethrown, so type
                // initialization still succeeds and the other members remain callable.
                Task.Run(() => Log.Error(ex, "Error while initializting metadata registry"));
            }
        }

        #endregion

        #region Public events

        public static event EventHandler LastWriteTimesChanged;
        public static event EventHandler ImageAndVideoSizesChanged;
        public static event EventHandler FilePathNumberOfFacesChanged;
        public static event EventHandler FilePathVideoDurationChanged;
        public static event EventHandler FilePathAspectRatioChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Values come back as one flat list of width and height pairs; for stored rows 1920x1080
        /// and 640x480 the list is [1920, 1080, 640, 480], and stepping by 2 yields two sizes.
        /// </summary>
        public static IEnumerable<Size> GetVideoAndImageSized()
        {
            var values = mSQLiteUtil.GetValues<long>(mDatabaseFullPath, "Resolution", "Width, Height", 0);
            var result = new List<Size>();

            for (var i = 0; i < values.Count; i += 2)
            {
                result.Add(new Size(values[i], values[i + 1]));
            }

            return result;
        }

        #region Add methods

        /// <summary>
        /// Each call inserts a new row, so repeated calls for the same path add further rows rather
        /// than replacing the earlier one.
        /// </summary>
        public static void AddNumberOfFaces(FilePath filePath, int value)
        {
            mSQLiteUtil.Insert(mDatabaseFullPath, "NumberOfFaces",
                SqlFieldValuePair.Int("Value", value),
                SqlFieldValuePair.Long("FilePathHash", filePath.GetHashCode()));
        }

        public static void AddImageOrVideoSize(FilePath filePath, Size size)
        {
            // The casts truncate fractional sizes, so a width of 1920.7 is stored as 1920.
            mSQLiteUtil.Insert(mDatabaseFullPath, "Resolution",
                SqlFieldValuePair.Long("Width", (long)size.Width),
                SqlFieldValuePair.Long("Height", (long)size.Height),
                SqlFieldValuePair.Long("FilePathHash", filePath.GetHashCode()));
        }

        public static void AddVideoDuration(FilePath filePath, TimeSpan duration)
        {
            // Duration is stored as ticks: 1.5 seconds becomes 15,000,000, and TryGetVideoDuration
            // converts it back with TimeSpan.FromTicks.
            mSQLiteUtil.Insert(mDatabaseFullPath, "VideoDuration",
                SqlFieldValuePair.Long("Value", duration.Ticks),
                SqlFieldValuePair.Long("FilePathHash", filePath.GetHashCode()));
        }

        public static void AddAspectRatio(FilePath filePath, AspectRatio aspectRatio)
        {
            mSQLiteUtil.Insert(mDatabaseFullPath, "AspectRatio",
                SqlFieldValuePair.Double("Value", aspectRatio.Value),
                SqlFieldValuePair.Int("FilePathHash", filePath.GetHashCode()));
        }

        public static void AddDateModified(FilePath filePath, DateTime dateModified)
        {
            mSQLiteUtil.Insert(mDatabaseFullPath, "DateModified",
                SqlFieldValuePair.DateTime("Value", dateModified),
                SqlFieldValuePair.Int("FilePathHash", filePath.GetHashCode()));
        }

        #endregion

        #region Try get methods

        /// <summary>
        /// -1 is passed as the fallback value, which separates the case with no stored row from a
        /// stored count of zero.
        /// </summary>
        public static long TryGetNumberOfFaces(FilePath filePath)
        {
            var result = mSQLiteUtil.GetValue<long>(mDatabaseFullPath, "NumberOfFaces", "Value", -1,
                SqlFieldValuePair.Int("FilePathHash", filePath.GetHashCode()));

            return result;
        }

        public static Size TryGetImageOrVideoSize(FilePath filePath)
        {
            var values = mSQLiteUtil.GetValues<long>(mDatabaseFullPath, "Resolution", "Width, Height",
                0, SqlFieldValuePair.Int("FilePathHash", filePath.GetHashCode()));

            // Only the first two values are used (width, then height); an empty result maps to
            // Size.Empty.
            return values.Any() ?
                new Size(values[0], values[1]) :
                Size.Empty;
        }

        public static TimeSpan TryGetVideoDuration(FilePath filePath)
        {
            var value = mSQLiteUtil.GetValue<long>(mDatabaseFullPath, "VideoDuration", "Value", 0,
                SqlFieldValuePair.Long("FilePathHash", filePath.GetHashCode()));

            // With the fallback of 0 a missing row gives TimeSpan.Zero, which looks the same as a
            // stored zero duration.
            return TimeSpan.FromTicks(value);
        }

        public static AspectRatio TryGetAspectRadio(FilePath filePath)
        {
            var value = mSQLiteUtil.GetValue<double>(mDatabaseFullPath, "AspectRatio", "Value", 0,
                SqlFieldValuePair.Int("FilePathHash", filePath.GetHashCode()));

            // A stored ratio of 0 is treated the same as a missing one and returns
            // AspectRatio.Zero.
            return value != 0 ? AspectRatio.FromValue(value, 50) : AspectRatio.Zero;
        }

        public static DateTime TryDateModified(FilePath filePath)
        {
            // DateTime.MinValue is the fallback that callers can compare against when no row
            // exists.
            var value = mSQLiteUtil.GetValue(mDatabaseFullPath, "DateModified", "Value", DateTime.MinValue,
                SqlFieldValuePair.Int("FilePathHash", filePath.GetHashCode()));

            return value;
        }
        #endregion

        /// <summary>
        /// Empties all five tables but raises no event, so call RaiseEvents afterwards if listeners
        /// must refresh.
        /// </summary>
        public static void ClearRegistry()
        {
            mSQLiteUtil.Delete(mDatabaseFullPath, "NumberOfFaces");
            mSQLiteUtil.Delete(mDatabaseFullPath, "AspectRatio");
            mSQLiteUtil.Delete(mDatabaseFullPath, "VideoDuration");
            mSQLiteUtil.Delete(mDatabaseFullPath, "Resolution");
            mSQLiteUtil.Delete(mDatabaseFullPath, "DateModified");
        }

        /// <summary>
        /// Raises every change event once, with a null sender and EventArgs.Empty, whether or not
        /// the matching data changed.
        /// </summary>
        public static void RaiseEvents()
        {
            RaiseLastWriteTimesChanged();
            RaiseImageAndVideoSizesChanged();
            RaiseFilePathAspectRatioChanged();
            RaiseFilePathNumberOfFacesChanged();
            RaiseFilePathVideoDurationChangedChanged();
        }

        #endregion

        #region Private methods

        private static void RaiseLastWriteTimesChanged()
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            var handler = LastWriteTimesChanged;
            if (handler != null)
                 handler(null,EventArgs.Empty); ;
        }

        private static void RaiseImageAndVideoSizesChanged()
        {
            var handler = ImageAndVideoSizesChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        private static void RaiseFilePathAspectRatioChanged()
        {
            var handler = FilePathAspectRatioChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        private static void RaiseFilePathNumberOfFacesChanged()
        {
            var handler = FilePathNumberOfFacesChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        private static void RaiseFilePathVideoDurationChangedChanged()
        {
            var handler = FilePathVideoDurationChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        #endregion
    }

}
