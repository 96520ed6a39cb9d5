/*
 * Holds what is known about one installation: its version, executable path and product name. All
 * three are set once through the constructor, since their setters are private.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    class MaxInstallationInfo
    {
        public VersionInfo Version { get; private set; }
        public FilePath ExeFilePath { get; private set; }
        public string ProductName { get; private set; }

        public MaxInstallationInfo(VersionInfo version, FilePath exeFilePath, string productName)
        {
            this.Version = version;
            this.ExeFilePath = exeFilePath;
            this.ProductName = productName;
        }

        /// <summary>
        /// The product name is left out of the text form; only the version and the executable path
        /// appear.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Ver: {0}, Exe: {1}", this.Version, this.ExeFilePath);
        }
    }
}
