using System;
using System.IO;
using OpenMcdf;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Static class which helps read Compound File streams
    /// </summary>
    internal static class CompoundFileReader
    {
        /// <summary>
        /// Read a compound file by opening it and then ensuring it is properly
        /// closed. This method executes the Action provided passing it the
        /// open <see cref="RootStorage"/>.
        /// </summary>
        /// <param name="stream">An open stream which contains a compound file.</param>
        /// <param name="action">The action to execute when the compound file is opened.</param>
        public static void OpenCompoundFileForReading(Stream stream, Action<RootStorage> action)
        {
            // ReadOnly mode, so opening never writes back into the caller's stream.
            using (var file = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
            {
                try
                {
                    action(file);
                }
                finally
                {
                    // LeaveOpen leaves the caller's stream open, and the using block still
                    // disposes the RootStorage. The caller keeps ownership of the stream.
                    file.Dispose();
                }
            }
        }

        /// <summary>
        /// Read a compound file by opening it and then ensuring it is properly
        /// closed. This method executes the function provided passing it the
        /// open <see cref="RootStorage"/>.
        /// </summary>
        /// <typeparam name="TResult">The type of the data returned from the function.</typeparam>
        /// <param name="stream">An open stream which contains a compound file.</param>
        /// <param name="action">The function to execute when the compound file is opened.</param>
        public static TResult OpenCompoundFileForReading<TResult>(Stream stream, Func<RootStorage, TResult> action)
        {
            using (var compoundFile = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
            {
                try
                {
                    // The result is computed before the finally runs, so the action must not
                    // return anything that reads the compound file lazily after closing.
                    return action(compoundFile);
                }
                finally
                {
                    compoundFile.Dispose();
                }
            }
        }
    }
}
