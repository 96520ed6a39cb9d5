using System;

namespace Connecter.Messaging
{
    /// <summary>
    /// Keys used with IMessageMediator; sender and receiver must use the same string.
    /// </summary>
    public static class MediatorActionMessages
    {
        public const String RefreshRepositories = "RefreshRepositoriesMessage";
        public const String RefreshItems = "RefreshItemsMessage";
        public const String RefreshWebProducts = "RefreshWebProductsMessage";
        public const String ShutdownApplication = "ShutdownApplicationMessage";
        public const String RestartApplication = "RestartApplicationMessage";
        public const String ShowHiddenFolders = "ShowHiddenFoldersMessage";
        public const String StartMatchingWithPhysicalFiles = "StartMatchingWithPhysicalFilesMessage";
        public const String ActivateWebProductsSearchMode = "ActivateWebProductsSearchModeMessage";
        public const String CloseSearchFields = "CloseSearchFieldsMessage";
        public const String OpenFeedbacker = "OpenFeedbackerMessage";
        /// <summary>
        /// From here on the values drop the Message suffix, so each value has to be read rather
        /// than derived from its name.
        /// </summary>
        public const String NavigateBackward = "NavigateBackward";
        public const String ResetTooltips = "ResetTooltips";
        public const String ActivateMainWindow = "ActivateMainWindow";
        public const String ActivateWorkflowsPanel = "ActivateWorkflowsPanel";
        public const String ActivateTagsPanel = "ActivateTagsPanel";
        public const String ActivateCollectionsPanel = "ActivateCollectionsPanel";
    }
}
