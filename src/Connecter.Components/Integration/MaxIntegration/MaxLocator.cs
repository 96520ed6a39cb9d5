/*
 * Finds Max installations by reading the local-machine registry subkey MaxRegistrySubKey, where
 * each child subkey is one installed version. HasAvailableInstallations only asks whether any
 * version has an install-directory value. Locate turns each version that has a usable directory
 * into an AppInstallationInfo, which pairs the executable path inside that directory with a
 * display name. LocateAsync runs the same scan on a pool thread. Value names are tried in array
 * order, and the first hit wins.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class MaxLocator : IDedicatedInstanceLocator
    {
        private const string MaxExeName = "3dsmax.exe";

        private const string MaxRegistrySubKey = @"Autodesk\3dsMax";
        private static string[] InstallDirRegEntryNames = { "Installdir", "InstallDir", "installdir" };
        private static string[] ProductNameRegEntryNames = { "ProductName", "Productname", "productname", "productname" };

        public bool HasAvailableInstallations
        {
            get
            {
                // Stays false when no version subkey holds an install-directory value, including
                // when there are no version subkeys at all.
                var hasMax = false;

                WindowsRegistryService.OnKey(RegistryRoot.LocalMachine, MaxRegistrySubKey, maxRegKey =>
                    {
                        var versionSubKeyNames = maxRegKey.GetSubKeyNames();
                        foreach (var versionSubKeyName in versionSubKeyNames)
                        {
                            using (var maxVersionRegKey = maxRegKey.OpenSubKey(versionSubKeyName))
                            {
                                foreach (var installDirRegEntryName in InstallDirRegEntryNames)
                                {
                                    var installDir = maxVersionRegKey.GetValue(installDirRegEntryName);
                                    if (installDir != null)
                                    {
                                        hasMax = true; //// NOTE: This check just verifies; if it has at least one installation. There might not be the max.exe inside the dir, but tough luck (installation issueas should be solved by 3ds Max).
                                        // This break leaves only the name loop; the outer loop
                                        // keeps visiting versions, which can never set hasMax back
                                        // to false.
                                        break;
                                    }
                                }
                            }
                        }
                    });

                return hasMax;
            }
        }

        public IEnumerable<AppInstallationInfo> Locate()
        {
            var installations = new List<AppInstallationInfo>();
            WindowsRegistryService.OnKey(RegistryRoot.LocalMachine, MaxRegistrySubKey, maxRegKey =>
                {
                    var versionSubKeyNames = maxRegKey.GetSubKeyNames();
                    foreach (var versionSubKeyName in versionSubKeyNames)
                    {
                        using (var maxVersionRegKey = maxRegKey.OpenSubKey(versionSubKeyName))
                        {
                            foreach (var installDirRegEntryName in InstallDirRegEntryNames)
                            {
                                var installDir = maxVersionRegKey.GetValue(installDirRegEntryName);
                                // A missing value moves on to the next spelling.
                                if (installDir == null)
                                    continue;

                                var installDirPath = StringUtil.ToDirectoryPath(installDir.ToString());
                                // If the value converts to an empty directory path, the next
                                // spelling is tried. A version with no usable spelling adds
                                // nothing.
                                if (installDirPath.IsNotNullOrEmpty())
                                {
                                    var version = VersionInfo.FromString(versionSubKeyName);
                                    var productName = GetProductName(maxVersionRegKey);
                                    var displayName = GetDisplayName(productName, version);

                                    // The executable path is the install directory joined with
                                    // MaxExeName.
                                    installations.Add(new AppInstallationInfo(installDirPath.GetFilePath(MaxExeName), displayName));

                                    // Leaves the name loop, so each version subkey adds at most
                                    // one entry.
                                    break;
                                }
                            }
                        }
                    }
                });

            return installations;
        }

        public Task<IEnumerable<AppInstallationInfo>> LocateAsync()
        {
            return Task.Run(() =>
            {
                return Locate();
            });
        }

        private string GetProductName(RegistryKey maxVersionKey)
        {
            // Stays empty when no spelling is present, and GetDisplayName then falls back to the
            // version number.
            var productName = string.Empty;
            foreach (var productNameRegEntryName in ProductNameRegEntryNames)
            {
                var productNameObj = maxVersionKey.GetValue(productNameRegEntryName);
                if (productNameObj != null)
                {
                    productName = productNameObj.ToString();
                    break;
                }
            }
            return productName;
        }

        private string GetDisplayName(string productName, VersionInfo version)
        {
            // The match ignores case. A product name holding the pattern's phrase followed by
            // digits such as 2017 yields a display name ending in 2017.
            var regNameMatches = Regex.Match(productName, @"3ds max (\d+)", RegexOptions.IgnoreCase);
            if (regNameMatches.Success)
            {
                return string.Format("3ds Max {0}", regNameMatches.Result("$1"));
            }

            // The fallback derives the year from the version: a Major of 18 formats 16 after "20",
            // so the name ends in 2016.
            return string.Format("3ds Max 20{0}", version.Major - 2);
        }
    }
}
