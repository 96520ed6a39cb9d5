/*
 * Contract for listing installed icon packages and available icons, and for installing or
 * uninstalling a package by GUID; installing returns an IconsPackageInstallResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Teamwork.CustomIcons
{
    interface ICustomIconsManager
    {
        Task<IEnumerable<CustomIconsPackage>> GetInstalledPackagesAsync();
        Task<IEnumerable<CustomIconData>> GetAvailableCustomIconsAsync();
        Task<IconsPackageInstallResult> InstallPackageAsync(System.Guid packageGuid);
        Task UninstallPackageAsync(System.Guid packageGuid);
    }
}
