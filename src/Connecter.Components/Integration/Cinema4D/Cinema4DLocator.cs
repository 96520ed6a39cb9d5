/*
 * Finds installed Cinema 4D versions in the Windows registry under the Maxon key of LocalMachine.
 * Each subkey whose name contains "Cinema 4D" is opened, and its version and install location
 * values are read. An installation record is built only when both values are present. LocateAsync
 * runs this synchronous registry scan on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Microsoft.Win32;

namespace Connecter.Components.Integration.Cinema4D {
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(ICinema4DLocator))]
  internal class Cinema4DLocator : ICinema4DLocator {
    /// <summary>
    /// Both spellings are tried in order; the first value present wins.
    /// </summary>
    private static string[] VersionRegEntryNames = new[] { "Version", "version" };
    private static string[] InstallDirRegEntryNames = new[] { "Location", "location" };
    private const string ExeName = "Cinema 4D.exe";
    private const string RegistrySubKey = "Maxon";

    public Task<IEnumerable<Cinema4DInstallationInfo>> LocateAsync() {
      return Task.Run(() => Locate());
    }

    private IEnumerable<Cinema4DInstallationInfo> Locate() {
      var result = new List<Cinema4DInstallationInfo>();

      WindowsRegistryService.OnKey(RegistryRoot.LocalMachine, RegistrySubKey, maxonRegKey => {
        var subKeysNames = maxonRegKey.GetSubKeyNames();
        foreach (var subKeyName in subKeysNames.Where(k => IsCinema4DVersionSubKey(k))) {
          // Each version subkey is disposed as soon as it has been read.
          using (var versionKey = maxonRegKey.OpenSubKey(subKeyName)) {
            var inst = TryGetInstlalationFromVersionKey(versionKey);
            if (inst != null) {
              result.Add(inst);
            }
          }
        }
      });
      return result;
    }

    private Cinema4DInstallationInfo TryGetInstlalationFromVersionKey(RegistryKey key) {
      var version = GetVersion(key);
      DirectoryPath installDir = GetInstallDir(key);

      if (version.IsNotNullOrEmpty() && installDir.IsNotNullOrEmpty()) {
        // For example, version "R25" and location "C:\C4D" give the executable "C:\C4D\Cinema
        // 4D.exe" and the display name "Cinema 4D R25".
        return new Cinema4DInstallationInfo(installDir.GetFilePath(ExeName), string.Format("Cinema 4D {0}", version), version);
      }
      return null;
    }

    private string GetVersion(RegistryKey key) {
      foreach (var versionRegName in VersionRegEntryNames) {
        var val = key.GetValue(versionRegName);
        if (val != null) {
          return val.ToString();
        }
      }
      // An empty string marks a missing version, which makes the caller skip this subkey.
      return string.Empty;
    }

    private static DirectoryPath GetInstallDir(RegistryKey key) {
      foreach (var locationRegName in InstallDirRegEntryNames) {
        var val = key.GetValue(locationRegName);
        if (val != null) {
          return val.ToString().ToDirectoryPath();
        }
      }
      return DirectoryPath.Empty;
    }

    private bool IsCinema4DVersionSubKey(string subKeyName) {
      // string.Contains is ordinal and case-sensitive, so a subkey named "cinema 4d" would not
      // match.
      return subKeyName.Contains("Cinema 4D");
    }
  }
}
