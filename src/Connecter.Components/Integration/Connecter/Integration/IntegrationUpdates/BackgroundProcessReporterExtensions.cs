/*
 * Turns each stage and failure of the integration update process into calls on the passed
 * reporter, keeping no state of its own. Stage methods put the same text into the reporter's
 * Message and into a registered activity. Failure methods add one or more errors and also register
 * an activity. IntegrationUpdated only registers an activity and leaves Message and the errors
 * untouched. The per-integration failure methods fill a fixed template with the integration name,
 * so the error and the activity carry identical text.
 */
using Connecter.Extensibility;

namespace Connecter.Integration.IntegrationUpdates
{
    internal static class BackgroundProcessReporterExtensions
    {
        private const string DownloadingMetadataFailed = "Error occurred while downloading metadata for the integrations";
        private const string ErrorWhileUpdatingIntegrationsFromRepository = "Error while updating the integrations from the repository";
        /// <summary>
        /// The {0} slot takes the plugin name; with "Foo" the text becomes "Error while updating
        /// the Foo from the build in version".
        /// </summary>
        private const string ErrorWhileUpdatingIntegrationFromBuildInVersionFormat = "Error while updating the {0} from the build in version";
        private const string ErrorWhileUpdatingIntegratinFromRepositoryFormat = "Error while updating {0} from the repository";
        private const string InstallerNotFoundForIntegrationFormat = "Integration installer not found for {0}";
        private const string AllIntegrationsAreUpToDate = "All integrations are up-to-date";

        private const string UpdatingIntegrationsFromBuldInVersion = "Updating the integrations from the build-in versions";
        private const string UpdatingIntegrationsFromRepository_ = "Updating the integrations from the repository";
        private const string CheckingForUpdates = "Checking for integration updates";

        public static void UpdatingIntegrationsFromBuildInVersion(this BackgroundProcessReporter reporter)
        {
            // Message holds the current status text, while RegisterActivity records the stage
            // separately, so both receive the same constant and stay in step.
            reporter.Message = UpdatingIntegrationsFromBuldInVersion;
            reporter.RegisterActivity(UpdatingIntegrationsFromBuldInVersion);
        }

        public static void UpdatingIntegrationsFromRepository(this BackgroundProcessReporter reporter)
        {
            reporter.Message = UpdatingIntegrationsFromRepository_;
            reporter.RegisterActivity(UpdatingIntegrationsFromRepository_);
        }
        public static void CheckingForIntegrationUpates(this BackgroundProcessReporter reporter)
        {
            reporter.Message = CheckingForUpdates;
            reporter.RegisterActivity(CheckingForUpdates);
        }

        public static void IntegrationsAreUpToDate(this BackgroundProcessReporter reporter)
        {
            reporter.Message = AllIntegrationsAreUpToDate;
            reporter.RegisterActivity(AllIntegrationsAreUpToDate);
        }

        public static void IntegrationUpdated(this BackgroundProcessReporter reporter, string pluginName, VersionInfo version)
        {
            // Uses the format-and-arguments form of RegisterActivity with the name as {0} and the
            // version as {1}; Message is not set, so the last stage text stays in place.
            reporter.RegisterActivity("{0} updated to version {1}", pluginName, version);
        }

        public static void ErrorWhileDownloadingMetadata(this BackgroundProcessReporter reporter, System.Exception ex)
        {
            // Adds two separate errors: the fixed description first, then the exception's own
            // message. Only the fixed description becomes an activity. ex must not be null,
            // because ex.Message is read.
            reporter.AddError(DownloadingMetadataFailed);
            reporter.AddError(ex.Message);
            reporter.RegisterActivity(DownloadingMetadataFailed);
        }

        public static void UpdatingAllIntegrationsFromRepositoryFailed(this BackgroundProcessReporter reporter)
        {
            reporter.AddError(ErrorWhileUpdatingIntegrationsFromRepository);
            reporter.RegisterActivity(ErrorWhileUpdatingIntegrationsFromRepository);
        }

        public static void UpdatingIntegrationFromBuildInVersionFailed(this BackgroundProcessReporter reporter, string pluginName)
        {
            // The string is formatted once and reused, so the error and the activity read the
            // same; with name "Foo" both get the Foo text.
            var activity = string.Format(ErrorWhileUpdatingIntegrationFromBuildInVersionFormat, pluginName);
            reporter.AddError(activity);
            reporter.RegisterActivity(activity);
        }
        
        public static void UpdatingIntegrationFromRepositoryFailed(this BackgroundProcessReporter reporter, string name)
        {
            var activity = string.Format(ErrorWhileUpdatingIntegratinFromRepositoryFormat, name);
            reporter.AddError(activity);
            reporter.RegisterActivity(activity);
        }

        public static void IntegrationInstallerNotFound(this BackgroundProcessReporter reporter, string name)
        {
            var activity = string.Format(InstallerNotFoundForIntegrationFormat, name);
            reporter.AddError(activity);
            reporter.RegisterActivity(activity);
        }
    }
}
