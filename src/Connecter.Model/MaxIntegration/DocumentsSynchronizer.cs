/*
 * Keeps the tags document and the root folders document in step with domain events from the
 * MessageBus. Initialize registers one handler per event type. Each handler wraps the matching
 * document call in an action and queues it on one task factory created with concurrency level 1.
 * Exceptions from an update are logged and do not reach the event publisher. Documents receive no
 * updates until Initialize has been called.
 */
using System;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using sybelio.Diagnostics;
using Connecter;

namespace Connecter.Model.MaxIntegration
{
	internal class DocumentsSynchronizer
	{
		/// <summary>
		/// Shared by both tag and root repository updates, so writes to the two documents are
		/// queued on the same factory.
		/// </summary>
		private readonly LimitedConcurrencyLevelTaskFactory mDocumentUpdatesTaskFactory;
		private readonly TagsDocument mTagsDoc;
		private readonly RootFoldersDocument mRootFoldersDoc;

		public DocumentsSynchronizer(TagsDocument tagsDoc, RootFoldersDocument rootFoldersDoc)
		{
			mTagsDoc = tagsDoc;
			mRootFoldersDoc = rootFoldersDoc;
			mDocumentUpdatesTaskFactory = new LimitedConcurrencyLevelTaskFactory(concurrencyLevel: 1);
		}

		public void Initialize()
		{
			// Only the two full-load events are registered with the with-history option; the
			// incremental add, remove and change events use the without-history option.
			MessageBus.RegisterEventHandler<RootTagsLoaded>(OnRootTagsLoadedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithHistory);
			MessageBus.RegisterEventHandler<TagAdded>(OnTagAddedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithoutHistory);
			MessageBus.RegisterEventHandler<TagRemoved>(OnTagRemovedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithoutHistory);
			MessageBus.RegisterEventHandler<TagNameChanged>(OnTagNameChangedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithoutHistory);
			MessageBus.RegisterEventHandler<TagParentChanged>(OnTagParentChangedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithoutHistory);
			MessageBus.RegisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithHistory);
			MessageBus.RegisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithoutHistory);
			MessageBus.RegisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithoutHistory);
			MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler, EventRegistrationOptions.StaticHandlerWithoutHistory);
		}

		/// <summary>
		/// Queues updateAction on the shared factory and returns at once, so the handler finishes
		/// before the document is written. The OnError continuation logs any exception under the
		/// tags message.
		/// </summary>
		private void UpdateTagsAsync(Action updateAction)
		{
			mDocumentUpdatesTaskFactory.StartNew(() =>
												 {
													 updateAction();
												 })
									.ContinueOnDefaultContext()
									.OnError(ex =>
											 {
												 Log.Error(ex, "Error while updating tags");
											 });
		}

		/// <summary>
		/// Same queueing as UpdateTagsAsync on the same factory; only the logged message differs.
		/// </summary>
		private void UpdateRootRepositoriesAsync(Action updateAction)
		{
			mDocumentUpdatesTaskFactory.StartNew(() =>
												 {
													 updateAction();
												 })
									.ContinueOnDefaultContext()
									.OnError(ex =>
											 {
												 Log.Error(ex, "Error while updating root repositories");
											 });
		}

		private void OnRootTagsLoadedDomainEventHandler(RootTagsLoaded evnt)
		{
			UpdateTagsAsync(() => { mTagsDoc.SetRootTags(evnt.RootTags); });
		}

		private void OnTagAddedDomainEventHandler(TagAdded evnt)
		{
			// A single tag is wrapped in a one-element array to reuse the batch AddTags. A tag
			// whose parent is not yet in the file is skipped there.
			UpdateTagsAsync(() => { mTagsDoc.AddTags(new[] { evnt.Tag }); });
		}

		private void OnTagRemovedDomainEventHandler(TagRemoved evnt)
		{
			UpdateTagsAsync(() => { mTagsDoc.RemoveTags(new[] { evnt.Tag }); });
		}
		
		private void OnTagNameChangedDomainEventHandler(TagNameChanged evnt)
		{
			UpdateTagsAsync(() => { mTagsDoc.UpdateTagName(evnt.Tag); });
		}

		private void OnTagParentChangedDomainEventHandler(TagParentChanged evnt)
		{
			UpdateTagsAsync(() => { mTagsDoc.UpdateTagParent(evnt.Tag, evnt.OldParent); });
		}

		private void OnRootRepositoriesLoadedDomainEventHandler(RootRepositoriesLoaded evnt)
		{
			UpdateRootRepositoriesAsync(() => { mRootFoldersDoc.SetFolders(evnt.RootRepositories); });
		}

		private void OnRootRepositoryAddedDomainEventHandler(RootRepositoryAdded evnt)
		{
			UpdateRootRepositoriesAsync(() => { mRootFoldersDoc.AddFolders(new IRepository[] { evnt.Repository }); });
		}

		private void OnRepositoriesRemovedDomainEventHandler(RepositoriesRemoved evnt)
		{
			// Only removals flagged as user roots touch the root folders document; other
			// repository removals are ignored here.
			if (evnt.WereUserRoots)
			{
				UpdateRootRepositoriesAsync(() => { mRootFoldersDoc.RemoveFolders(evnt.Repositories); });
			}
		}

		private void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
		{
			// Path changes of repositories that are not user roots do not reach the root folders
			// document.
			if (evnt.Repository.IsUserRoot)
			{
				UpdateRootRepositoriesAsync(() => { mRootFoldersDoc.UpdateFolderPath(evnt.Repository, evnt.OldRepositoryPath); });
			}
		}
	}
}
