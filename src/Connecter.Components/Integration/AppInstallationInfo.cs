using Connecter.IO;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// Registry entry for the installed applicationns.
    /// </summary>
    internal class AppInstallationInfo
    {
        /// <summary>
        /// The executable file of the installation user interface.
        /// </summary>
        public FilePath ExeFilePath { get; private set; }

        /// <summary>
        /// Display name of the installed application. 
        /// </summary>
        public string DisplayName { get; private set; }

        public AppInstallationInfo(FilePath exeFilePath, string displayName)
        {
            ExeFilePath = exeFilePath;
            DisplayName = displayName;
        }

        /// <summary>
        /// For logs and diagnostics. Null values are formatted as empty strings, so this never
        /// throws on them.
        /// </summary>
        public override string ToString()
        {
            return string.Format("DisplayName: {0}, Exe: {1}", DisplayName, ExeFilePath);
        }
    }
}
