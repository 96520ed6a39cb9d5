/*
 * Keeps three integration documents (settings, tags and root folders) in step with the application
 * by turning message bus events and studio-library changes into document updates. The constructor
 * builds the documents in one directory and subscribes to the settings-related events. Initialize
 * prepares the settings document. Run then writes the workspace type and studio path and
 * subscribes to tag and repository events. Every handler only queues a small action on one shared
 * single-slot task factory, so the handler returns at once and document writes run one at a time.
 */
using System;
using System.Runtime.CompilerServices;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.Components.Integration.MaxIntegration;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    internal class DocumentsSynchronizer : IDocumentSynchronizer
    {
        private readonly ISettingsManager mSettingsManager;
        private readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;
        private readonly LimitedConcurrencyLevelTaskFactory mDocumentUpdatesTaskFactory;

        /// <summary>
        /// Fixed at construction and used in two places: the format flag handed to TagsDocument,
        /// and the workspace type name written by RefreshSettingsDoc.
        /// </summary>
        private bool mUseCompatibilityMode;

        public TagsDocument TagsDoc { get; private set; }
        public RootFoldersDocument RootFoldersDoc { get; private set; }
        public SettingsDocument SettingsDoc { get; private set; }

        public DocumentsSynchronizer(IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager,
            DirectoryPath documentsDirectoryPath,
            bool useCompatibilityMode)
        {
            mSettingsManager = settingsManager;
            mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;

            mUseCompatibilityMode = useCompatibilityMode;

            SettingsDoc = new SettingsDocument(fileSystem, documentsDirectoryPath);
            TagsDoc = new TagsDocument(fileSystem, documentsDirectoryPath, mUseCompatibilityMode);
            RootFoldersDoc = new RootFoldersDocument(fileSystem, documentsDirectoryPath);

            //Create a task factory for updates manages by this subscriber, allowing only
            //one update task to be processed at any given time
            mDocumentUpdatesTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);

            // Settings subscriptions are made here in the constructor, while tag and repository
            // subscriptions wait for Run. The two listener-started events are registered with
            // ReplayLastEvent; the version event is registered without it.
            mItemPreviewWithStudioGenerationManager.StudiosLibraryDirectoryChanged += this.OnStudiosLibraryDirectoryChangedEventHandler;
            MessageBus.RegisterEventHandler<MaxIntegrationVersionUpdated>(OnMaxIntegrationVersionUpdatedEventHandler);
            MessageBus.RegisterEventHandler<JsonTcpListenerStarted>(this.OnJsonListenerStartedEventHandler, EventRegistrationOptions.ReplayLastEvent);
            MessageBus.RegisterEventHandler<XmlTcpListenerStarted>(this.OnXmlTcpListenerStartedEventHandler, EventRegistrationOptions.ReplayLastEvent);
        }

        /// <summary>
        /// Only the settings document is initialized here. The tags and root folders documents get
        /// their content from the events registered in Run.
        /// </summary>
        public void Initialize()
        {
            SettingsDoc.Initialize();
        }

        public void Run()
        {
            // Runs synchronously on the caller's thread rather than through the task factory, and
            // before any tag or repository handler is registered.
            this.RefreshSettingsDoc();

            // The full-set "loaded" events are registered with ReplayLastEvent and replace the
            // whole document content. The add, remove and change events are registered without it
            // and apply incremental edits on top.
            MessageBus.RegisterEventHandler<RootTagsLoaded>(OnRootTagsLoadedDomainEventHandler, EventRegistrationOptions.ReplayLastEvent);
            MessageBus.RegisterEventHandler<TagAdded>(OnTagAddedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagRemoved>(OnTagRemovedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagNameChanged>(this.OnTagNameChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagParentChanged>(this.OnTagParentChangedDomainEventHandler);

            MessageBus.RegisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler, EventRegistrationOptions.ReplayLastEvent);
            MessageBus.RegisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoriesRemoved>(this.OnRepositoriesRemovedDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(this.OnRepositoryFullPathChangedDomainEventHandler);
        }

        private void RefreshSettingsDoc()
        {
            // With compatibility mode on, Teamwork is written as "ServerlessTeamwork" and every
            // other type as its enum name from ToString. With it off, WorkspaceTypeNameProvider
            // supplies the name for every type.
            var workspaceType = mSettingsManager.ActiveWorkspace.WorkspaceType;

            //Legacy
            if (mUseCompatibilityMode)
                SettingsDoc.WorkspaceType = workspaceType == WorkspaceType.Teamwork ? "ServerlessTeamwork" : workspaceType.ToString();
            else
                SettingsDoc.WorkspaceType = WorkspaceTypeNameProvider.GetTypeName(workspaceType);

            // The studio directory is read once here. Later changes arrive through
            // OnStudiosLibraryDirectoryChangedEventHandler, which overwrites this value.
            SettingsDoc.PreviewStudiosLibraryDirectoryPath = mItemPreviewWithStudioGenerationManager.StudiosDirectoryPath.FullPath;
        }

        /// <summary>
        /// UpdateTagsAsync, UpdateSettingsAsync and UpdateRootRepositoriesAsync differ only in
        /// their log text. All three queue on the same factory, so a tag update and a settings
        /// update never run at the same time either. The caller does not wait for the task, and an
        /// exception thrown by the action is only logged, never rethrown to the event publisher.
        /// </summary>
        private void UpdateTagsAsync(Action updateAction)
        {
            mDocumentUpdatesTaskFactory
                .StartNew(
            () =>
            {
                    updateAction.Invoke();
                })
                    .ContinueOnDefaultContext()
                    .OnError(ex =>
                    {
                        sybelio.Diagnostics.Log.Error(ex, "Error while updating tags");
                    });
        }

        private void UpdateSettingsAsync(Action updateAction)
        {
            mDocumentUpdatesTaskFactory
                .StartNew(
            () =>
            {
                updateAction.Invoke();
            })
                .ContinueOnDefaultContext()
                .OnError(ex =>
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while updating settings");
                });
        }

        private void UpdateRootRepositoriesAsync(Action updateAction)
        {
            mDocumentUpdatesTaskFactory
                .StartNew(
            () =>
                {
                    updateAction.Invoke();
                })
                .ContinueOnDefaultContext()
                    .OnError(ex =>
                    {
                        sybelio.Diagnostics.Log.Error(ex, "Error while updating root repositories");
                    });
        }

        /// <summary>
        /// Stores the port the JSON listener reports in the settings document. The XML handler
        /// below does the same for its own port property.
        /// </summary>
        private void OnJsonListenerStartedEventHandler(JsonTcpListenerStarted evnt)
        {
            this.UpdateSettingsAsync(() =>
            {
                SettingsDoc.JsonMessagingTcpPort = evnt.Port;
            });
        }

        private void OnXmlTcpListenerStartedEventHandler(XmlTcpListenerStarted evnt)
        {
            this.UpdateSettingsAsync(() =>
            {
                SettingsDoc.XmlMessagingTcpPort = evnt.Port;
            });
        }

        private void OnMaxIntegrationVersionUpdatedEventHandler(MaxIntegrationVersionUpdated evnt)
        {
            this.UpdateSettingsAsync(() =>
            {
                // The version object is stored in the settings document as its ToString text.
                SettingsDoc.MaxIntegrationVersion = evnt.Version.ToString();
            });
        }

        private void OnRootTagsLoadedDomainEventHandler(RootTagsLoaded evnt)
        {
            this.UpdateTagsAsync(() =>
            {
                TagsDoc.SetRootTags(evnt.RootTags);
            });
        }

        private void OnTagAddedDomainEventHandler(TagAdded evnt)
        {
            this.UpdateTagsAsync(() =>
            {
                // The single tag is wrapped in a one-element array so the collection-taking
                // AddTags can be used. RemoveTags below is called the same way.
                TagsDoc.AddTags(new[] { evnt.Tag });
            });
        }

        private void OnTagRemovedDomainEventHandler(TagRemoved evnt)
        {
            this.UpdateTagsAsync(() =>
            {
                TagsDoc.RemoveTags(new[] { evnt.Tag });
            });
        }

        private void OnTagNameChangedDomainEventHandler(TagNameChanged evnt)
        {
            this.UpdateTagsAsync(() =>
            {
                TagsDoc.UpdateTagName(evnt.Tag);
            });
        }

        private void OnTagParentChangedDomainEventHandler(TagParentChanged evnt)
        {
            this.UpdateTagsAsync(() =>
            {
                // The previous parent is passed along with the tag, which already carries its new
                // parent.
                TagsDoc.UpdateTagParent(evnt.Tag, evnt.OldParent);
            });
        }

        private void OnRootRepositoriesLoadedDomainEventHandler(RootRepositoriesLoaded evnt)
        {
            this.UpdateRootRepositoriesAsync(() =>
            {
                 RootFoldersDoc.SetFolders(evnt.RootRepositories);
            });
        }

        private void OnRootRepositoryAddedDomainEventHandler(RootRepositoryAdded evnt)
        {
            this.UpdateRootRepositoriesAsync(() =>
            {
                // A single added repository is wrapped in a one-element array for the
                // collection-taking AddFolders.
                RootFoldersDoc.AddFolders(new[] { evnt.Repository });
            });
        }

        private void OnRepositoriesRemovedDomainEventHandler(RepositoriesRemoved evnt)
        {
            // Removals not flagged WereUserRoots are ignored without queueing anything, because
            // the root folders document only tracks user roots.
            if (evnt.WereUserRoots)
                this.UpdateRootRepositoriesAsync(() =>
                {
                    RootFoldersDoc.RemoveFolders(evnt.Repositories);
                });
        }

        private void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
        {
            // Only path changes of user root repositories reach the document. The previous path is
            // passed along with the repository.
            if (evnt.Repository.IsUserRoot)
                this.UpdateRootRepositoriesAsync(() =>
                {
                    RootFoldersDoc.UpdateFolderPath(evnt.Repository, evnt.OldRepositoryPath);
                });
        }

        /// <summary>
        /// Raised by the preview manager as a plain .NET event, not through the message bus. The
        /// new path replaces the one written by RefreshSettingsDoc.
        /// </summary>
        private void OnStudiosLibraryDirectoryChangedEventHandler(object sender, sybelio.SingleValueEventArgs<DirectoryPath> e)
        {
            this.UpdateSettingsAsync(() =>
            {
                SettingsDoc.PreviewStudiosLibraryDirectoryPath = e.Value.FullPath;
            });
        }
    }
}
