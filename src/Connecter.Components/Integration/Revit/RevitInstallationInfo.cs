/*
 * A located Revit executable with its version name, which DedicatedRevitLocator compares against
 * add-in RevitVersionName values.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.Revit
{
    internal class RevitInstallationInfo : AppInstallationInfo
    {
        public string VersionName { get; private set; }

        public RevitInstallationInfo(FilePath exeFilePath, string displayName, string versionName)
            : base(exeFilePath, displayName)
        {
            VersionName = versionName;
        }
    }
}
