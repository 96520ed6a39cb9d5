/*
 * Install outcomes; PackageNotFound is zero, so it is the default value.
 */
namespace Connecter.Teamwork.CustomIcons
{
    enum IconsPackageInstallResult
    {
        PackageNotFound,
        PackageAlreadyInstalled,
        PackageCorrupted,
        Success,
        Fail
    }
}
