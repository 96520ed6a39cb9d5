/*
 * String keys naming the notifications sent through a mediator: application start-up and shut-down
 * stages, resource release, the start and end of item supply and of web product downloads, and
 * changes to web categories and resource packages.
 */
namespace Connecter.Messaging
{
    public static class MediatorNotificationMessages
    {
        /// <summary>
        /// Because these are const, each value is copied into calling code at build time, so
        /// changing a value means rebuilding every caller that uses it.
        /// </summary>
        public const string ApplicationCoreInitialized = "ApplicationCoreInitializedMessage";
        public const string ApplicationInitializing = "ApplicationInitializing";
        public const string BeforeApplicationFullyInitialized = "BeforeApplicationFullyInitializedMessage";
        public const string ApplicationFullyInitialized = "ApplicationFullyInitializedMessage";
        public const string BeforeApplicationShutDown = "BeforeApplicationShutDownMessage";
        public const string ApplicationIsShuttingDown = "ApplicationIsShuttingDownMessage";
        public const string ReleaseResources = "ReleaseResourcesnMessage";
        public const string ItemsSupplyStarted = "ItemsSupplyStartedMessage";
        public const string ItemsSupplyEnded = "ItemsSupplyEndedMessage";
        public const string WebCategoriesChanged = "WebCategoriesChangedMessage";
        public const string ResourcePackagesChanged = "ResourcePackagesChangedMessage";
        public const string WebProductsDownloadStarted = "WebProductsDownloadStartedMessage";
        public const string WebProductsDownloadEnded = "WebProductsDownloadEndedMessage";
    }
}
