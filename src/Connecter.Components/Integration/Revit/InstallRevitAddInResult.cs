/*
 * Describes the outcome of a Revit add-in install as a status. Results are created only through
 * the static factory methods because the constructor is private.
 */
namespace Connecter.Components.Integration.Revit
{
    internal class InstallRevitAddInResult
    {
        public bool IsSuccessful
        {
            get { return Status == InstallRevitAddInStatus.Success; }
        }

        /// <summary>
        /// Any status other than Success counts as failed, including AddInAlreadyInstalled.
        /// </summary>
        public bool HasFailed
        {
            get { return !IsSuccessful; }
        }

        /// <summary>
        /// Set only by Successfull; results from the other factories leave it null.
        /// </summary>
        public PluginManifest Manifest { get; private set; }

        public InstallRevitAddInStatus Status { get; private set; }

        private InstallRevitAddInResult()
        {
        }

        public static InstallRevitAddInResult Successfull(PluginManifest manifest)
        {
            return new InstallRevitAddInResult
            {
                Status = InstallRevitAddInStatus.Success,
                Manifest = manifest
            };
        }

        public static InstallRevitAddInResult PackageIsInvalid()
        {
            return new InstallRevitAddInResult
            {
                Status = InstallRevitAddInStatus.PackageIsNotValid
            };
        }

        public static InstallRevitAddInResult AddInAlreadyInstalled()
        {
            return new InstallRevitAddInResult
            {
                Status = InstallRevitAddInStatus.AddInAlreadyInstalled
            };
        }

        public static InstallRevitAddInResult AddInFilesAreInUse()
        {
            return new InstallRevitAddInResult
            {
                Status = InstallRevitAddInStatus.AddInFilesAreInUse
            };
        }
    }
}
