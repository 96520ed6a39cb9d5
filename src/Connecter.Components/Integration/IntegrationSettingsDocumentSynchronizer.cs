/*
 * Keeps a JSON settings document in the integration directory in step with application state.
 * Initialize must be called first: it initializes the document, subscribes to the studios-library
 * change event, and registers for the JSON and XML TCP listener started messages, which are
 * handled on the UI thread. Run then writes the workspace type and the current directory paths in
 * one pass. Each later event queues a write of one property.
 */
using System;
using Connecter;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.Integration;
using Connecter.IO;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    internal class IntegrationSettingsDocumentSynchronizer : IDocumentSynchronizer
    {
        readonly ISettingsManager mSettingsManager;
        readonly IIntegrationSettings mIntegrationSettings;
        readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;

        /// <summary>
        /// Created with a concurrency level of 1, so queued document updates run one at a time and
        /// two event writes never overlap.
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskFactory mDocumentUpdatesTaskFactory;

        public JsonSettingsDocument SettingsDoc { get; private set; }

        public IntegrationSettingsDocumentSynchronizer(IFileSystem fileSystem, ISettingsManager settingsManager, IIntegrationSettings integrationSettings, IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
        {
            mSettingsManager = settingsManager;
            mIntegrationSettings = integrationSettings;
            mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;

            SettingsDoc = new JsonSettingsDocument(fileSystem, integrationSettings.IntegrationDirectory);

            mDocumentUpdatesTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
        }

        public void Initialize()
        {
            SettingsDoc.Initialize();
            mItemPreviewWithStudioGenerationManager.StudiosLibraryDirectoryChanged += OnStudiosLibraryDirectoryChangedEventHandler;
            MessageBus.RegisterEventHandler<JsonTcpListenerStarted>(OnJsonListenerStartedEventHandler, EventRegistrationOptions.ExecuteOnUIThread);
            MessageBus.RegisterEventHandler<XmlTcpListenerStarted>(OnXmlTcpListenerStartedEventHandler, EventRegistrationOptions.ExecuteOnUIThread);
        }

        public void Run()
        {
            RefreshSettingsDoc();
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. The workspace type is stored by its
        /// provider-given name, and each directory as its full path string.
        /// </summary>
        private void RefreshSettingsDoc()
        {
            WorkspaceType type = mSettingsManager.ActiveWorkspace.WorkspaceType;
            SettingsDoc.WorkspaceType = WorkspaceTypeNameProvider.GetTypeName(type);
            SettingsDoc.MessagesDirectoryPath = mIntegrationSettings.IntegrationBufferDirectory.FullPath;
            SettingsDoc.ClientSessionsDirectoryPath = mIntegrationSettings.ClientSessionsDirectoryPath.FullPath;
            SettingsDoc.PreviewStudiosLibraryDirectoryPath = mItemPreviewWithStudioGenerationManager.StudiosDirectoryPath.FullPath;
        }

        #region Private Methods

        /// <summary>
        /// Fire-and-forget: the task is not awaited, so the event handler returns at once. A
        /// failing update is only logged through the OnError continuation, which runs on the
        /// default context.
        /// </summary>
        private void UpdateSettingsAsync(Action updateAction)
        {
            mDocumentUpdatesTaskFactory.StartNew(() =>
            {
                updateAction();
            }).ContinueOnDefaultContext()
            .OnError(ex =>
            {
                Log.Error(ex, "Error while updating root repositories");
            });
        }

        /// <summary>
        /// The event's port is captured by the lambda and written only when the queued task runs.
        /// </summary>
        private void OnXmlTcpListenerStartedEventHandler(XmlTcpListenerStarted evnt)
        {
            UpdateSettingsAsync(() =>
            {
                SettingsDoc.XmlMessagingTcpPort = evnt.Port;
            });
            
        }

        private void OnJsonListenerStartedEventHandler(JsonTcpListenerStarted evnt)
        {
            UpdateSettingsAsync(() =>
            {
                SettingsDoc.JsonMessagingTcpPort = evnt.Port;
            });
        }

        /// <summary>
        /// Fires when the studios library directory changes after startup, keeping the value
        /// written by Run current.
        /// </summary>
        private void OnStudiosLibraryDirectoryChangedEventHandler(object sender, SingleValueEventArgs<DirectoryPath> e)
        {
            UpdateSettingsAsync(() =>
            {
                SettingsDoc.PreviewStudiosLibraryDirectoryPath = e.Value.FullPath;
            });
        }

        #endregion
    }
}
