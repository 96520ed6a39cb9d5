using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using sybelio.Diagnostics;

namespace Connecter.Model
{
    /// <summary>
    /// Written for the build from its callers (no part carries it): hands the gallery its items.
    /// On every committed state change it asks the exported supply action descriptors for the
    /// state's ItemsSupplyType, runs the action and makes the container it supplies the state's
    /// CurrentItemsContainer (GalleryViewModel builds its pipeline from it). Actions of cachable
    /// descriptors are kept and reused while they can still supply the state (CanSupplyItems);
    /// the others are created anew for each state; "RefreshItemsMessage"
    /// supplies the current state anew, and so does a changed "Show files in subfolders/subtags"
    /// that leaves the current action unfit (the actions keep the setting they were created with).
    /// The supply is announced with the mediator's "ItemsSupplyStartedMessage" and
    /// "ItemsSupplyEndedMessage".
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsSupplyManager : ApplicationComponentBase
    {
        private readonly IItemsSupplyActionDescriptor[] mDescriptors;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IMessageMediator mMessageMediator;
        private readonly List<IItemsSupplyAction> mCachedActions = new List<IItemsSupplyAction>();

        private IItemsSupplyAction mCurrentAction;
        private SupplySubscription<IItemsContainer> mSubscription;

        [ImportingConstructor]
        public ItemsSupplyManager([ImportMany] IEnumerable<IItemsSupplyActionDescriptor> descriptors,
            ICurrentStateService currentStateService, IMessageMediator messageMediator)
        {
            mDescriptors = descriptors.ToArray();
            mCurrentStateService = currentStateService;
            mMessageMediator = messageMediator;
        }

        public override AppComponentInitResult Initialize()
        {
            mCurrentStateService.CurrentAtomicStateChanged += OnCurrentAtomicStateChangedEventHandler;
            mMessageMediator.RegisterHandler(MediatorActionMessages.RefreshItems, OnRefreshItemsMessageHandler);
            MessageBus.RegisterEventHandler<RepositoryShowFilesInSubfoldersChanged>(OnRepositoryShowFilesInSubfoldersChangedDomainEventHandler, EventRegistrationOptions.ExecuteOnUIThread);
            MessageBus.RegisterEventHandler<ShowFilesInSubtagsChanged>(OnShowFilesInSubtagsChangedDomainEventHandler, EventRegistrationOptions.ExecuteOnUIThread);
            return AppComponentInitResult.Keep;
        }

        public override void ReleaseResources()
        {
            mCurrentStateService.CurrentAtomicStateChanged -= OnCurrentAtomicStateChangedEventHandler;
            mMessageMediator.UnregisterHandler(MediatorActionMessages.RefreshItems, OnRefreshItemsMessageHandler);
            MessageBus.UnregisterEventHandler<RepositoryShowFilesInSubfoldersChanged>(OnRepositoryShowFilesInSubfoldersChangedDomainEventHandler);
            MessageBus.UnregisterEventHandler<ShowFilesInSubtagsChanged>(OnShowFilesInSubtagsChangedDomainEventHandler);
            mSubscription?.Cancel();
            foreach (var action in mCachedActions.Concat(new[] { mCurrentAction }).Where(a => a != null).Distinct().ToArray())
                action.Dispose();
            mCachedActions.Clear();
            mCurrentAction = null;
        }

        private void OnCurrentAtomicStateChangedEventHandler(object sender, AtomicStateChangedEventArgs e)
        {
            SupplyItems(refresh: false);
        }

        private void OnRefreshItemsMessageHandler()
        {
            SupplyItems(refresh: true);
        }

        private void OnRepositoryShowFilesInSubfoldersChangedDomainEventHandler(RepositoryShowFilesInSubfoldersChanged evnt)
        {
            SupplyItemsIfCurrentActionIsUnfit();
        }

        private void OnShowFilesInSubtagsChangedDomainEventHandler(ShowFilesInSubtagsChanged evnt)
        {
            SupplyItemsIfCurrentActionIsUnfit();
        }

        private void SupplyItemsIfCurrentActionIsUnfit()
        {
            // Searches ignore the setting, and their actions never fit.
            if (mCurrentAction != null && mCurrentStateService.ItemsMode == ItemsSupplyMode.Normal && !mCurrentAction.CanSupplyItems(mCurrentStateService))
                SupplyItems(refresh: false);
        }

        private void SupplyItems(bool refresh)
        {
            try
            {
                // A running cachable action that still serves the state keeps its container (a
                // change that does not touch the items shown). Other actions hold what they were
                // created for (the selected collections, statuses, tags...) and are made anew.
                if (!refresh && mCurrentAction != null && mCachedActions.Contains(mCurrentAction) && mCurrentAction.CanSupplyItems(mCurrentStateService))
                    return;

                mSubscription?.Cancel();
                mSubscription = null;
                if (mCurrentAction != null && !mCachedActions.Contains(mCurrentAction))
                    mCurrentAction.Dispose();
                mCurrentAction = null;

                var action = mCachedActions.FirstOrDefault(a => a.CanSupplyItems(mCurrentStateService));
                if (action != null && refresh)
                {
                    mCachedActions.Remove(action);
                    action.Dispose();
                    action = null;
                }

                if (action == null)
                {
                    var descriptor = mDescriptors.FirstOrDefault(d => d.CanCreateAction(mCurrentStateService.ItemsSupplyType));
                    if (descriptor == null)
                    {
                        mCurrentStateService.CurrentItemsContainer = null;
                        return;
                    }

                    action = descriptor.Create(mCurrentStateService);
                    action.Initialize();
                    if (descriptor.IsActionCachable)
                        mCachedActions.Add(action);
                }

                mCurrentAction = action;
                var suppliedAction = action;
                mSubscription = new SupplySubscription<IItemsContainer>(
                    (id, container) => mCurrentStateService.CurrentItemsContainer = container,
                    onStartSupply: id => mMessageMediator.SendMessage(MediatorNotificationMessages.ItemsSupplyStarted),
                    onEndSupply: id => mMessageMediator.SendMessage(MediatorNotificationMessages.ItemsSupplyEnded),
                    onErrorWhileSupplying: (id, ex) =>
                    {
                        Log.Error(ex, "Error while supplying items");
                        // A faulted action the descriptor asks to drop is not reused.
                        if (suppliedAction.DisposeIfFauled && mCachedActions.Remove(suppliedAction) && !ReferenceEquals(suppliedAction, mCurrentAction))
                            suppliedAction.Dispose();
                        mMessageMediator.SendMessage(MediatorNotificationMessages.ItemsSupplyEnded);
                    });
                action.SupplyItems(mSubscription);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while supplying the items of the current state");
            }
        }
    }
}
