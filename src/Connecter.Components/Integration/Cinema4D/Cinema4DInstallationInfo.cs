/*
 * Describes one installed Cinema 4D: the base holds the executable path and display name, and
 * VersionName keeps the raw version string.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.Cinema4D {
  class Cinema4DInstallationInfo : AppInstallationInfo {
    public string VersionName { get; private set; }

    public Cinema4DInstallationInfo(FilePath exeFilePath, string displayName, string versionName) : base(exeFilePath, displayName) {
      VersionName = versionName;
    }
  }
}
