/*
 * Fetches custom icon package data over HTTP from one fixed base address and turns the UTF-8 JSON
 * replies into DTOs with Json.NET. A registry file lists the name, GUID and version of every
 * available package, while each package's full content, including icon data, sits at a path built
 * from its GUID. DownloadPackageInfoAsync downloads the whole registry on every call and picks one
 * entry, which a caller can then hand to DownloadPackageAsync. Each download creates and disposes
 * its own WebClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Connecter.Teamwork.CustomIcons
{
    static class CustomIconsDownloader
    {
        private const string PackagesUrl = "https://icons.example/icon_packages";

        public static async Task<IEnumerable<CustomIconsPackageInfoDTO>> DownloadAvailableIconsPackagesAsync()
        {
            using (var webClient = new WebClient())
            {
                var url = $"{PackagesUrl}/icon_packages_registry.json";
                // ConfigureAwait(false) lets the rest of the method run without returning to the
                // caller's synchronization context.
                var resultBytes = await webClient.DownloadDataTaskAsync(url).ConfigureAwait(false);

                var resultString = Encoding.UTF8.GetString(resultBytes);

                // The registry JSON is expected to wrap the list in a root object with a Packages
                // array, and only that array is returned.
                return JsonConvert.DeserializeObject<CustomIconsPackagesRegistryDTO>(resultString).Packages;
            }
        }

        public static async Task<CustomIconsPackageInfoDTO> DownloadPackageInfoAsync(Guid packageGuid)
        {
            var packages = await DownloadAvailableIconsPackagesAsync().ConfigureAwait(false);

            // Compares GUIDs only, so the first matching entry wins if the registry repeats a
            // GUID, and null is returned when none matches.
            return packages.FirstOrDefault(p => p.Guid == packageGuid);
        }

        public static async Task<CustomIconsPackageDTO> DownloadPackageAsync(CustomIconsPackageInfoDTO registryEntry)
        {
            using (var webClient = new WebClient())
            {
                var fileName = $"{registryEntry.Guid.ToString()}.cntrpkg";
                // Only the entry's Guid is used: for a GUID g the request goes to the base address
                // followed by /g/g.cntrpkg, whatever the entry's name or version.
                var url = $"{PackagesUrl}/{registryEntry.Guid.ToString()}/{fileName}";
                var resultBytes = await webClient.DownloadDataTaskAsync(url).ConfigureAwait(false);

                var resultString = Encoding.UTF8.GetString(resultBytes);

                return JsonConvert.DeserializeObject<CustomIconsPackageDTO>(resultString);
            }
        }
        
    }

    class CustomIconDataDTO
    {
        public Guid Guid { get; set; }

        public int Index { get; set; }

        public string Name { get; set; }

        public string Data { get; set; }
    }

    /// <summary>
    /// Shape of a downloaded package file, which holds its icons inline in addition to the identity
    /// fields the registry entry carries.
    /// </summary>
    class CustomIconsPackageDTO
    {
        public Guid Guid { get; set; }

        public Version Version { get; set; }

        public string Name { get; set; }

        public CustomIconDataDTO[] Icons { get; set; }
    }

    internal class CustomIconsPackagesRegistryDTO
    {
        public CustomIconsPackageInfoDTO[] Packages { get; set; }
    }

    internal class CustomIconsPackageInfoDTO
    {
        public string Name { get; set; }

        public Guid Guid { get; set; }

        public Version Version { get; set; }
    }
}
