using System;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Provides the results from reading the version number from a Revit file.
    /// </summary>
    public class ReadRevitVersionResult
    {
        /// <summary>
        /// Create a result with no version
        /// </summary>
        public static readonly ReadRevitVersionResult WithoutVersion = new ReadRevitVersionResult(string.Empty);

        /// <summary>
        /// Create a result with version
        /// </summary>
        /// <param name="version">The version number for the Revit file.</param>
        /// <returns>A new <see cref="ReadRevitVersionResult"/> containing the number.</returns>
        public static ReadRevitVersionResult WithVersion(string version)
        {
            // A null or empty version gives a result whose HasVersion is false, just like
            // WithoutVersion.
            return new ReadRevitVersionResult(version);
        }

        #region Properties
        /// <summary>
        /// Returns <c>true</c> if the version is specified (not null or empty), 
        /// otherwise <c>false</c>.
        /// </summary>
        public bool HasVersion
        {
            // Treats null and empty alike, so callers should test HasVersion rather than comparing
            // Version with null.
            get { return !string.IsNullOrEmpty(Version); }
        }

        /// <summary>
        /// Gets the version number.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; private set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadRevitVersionResult" /> class.
        /// </summary>
        /// <param name="version">The version.</param>
        private ReadRevitVersionResult(string version)
        {
            // The constructor is private so that instances only come from WithVersion or the
            // shared WithoutVersion.
            Version = version;
        }
    }
}
