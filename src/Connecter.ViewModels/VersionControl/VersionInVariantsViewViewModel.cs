/*
 * Shows one item version in the variants view together with its statuses, listed through a
 * ListCollectionView sorted by StatusComparer. Each status is wrapped together with the workflow
 * ordering priority that the workflows container returns for it. The list is rebuilt from
 * VersionDetails.Statuses when the view loads. It is also rebuilt through DelayedOperationHelper
 * whenever the item reports a change to its VersionStatuses property.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.Previews;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Components.Lightbox;
using Connecter.Components.ModelsVisualizer;
using Connecter.Components.VideoPlayer;
using sybelio.Collections;
using System.Windows.Data;

namespace Connecter.ViewModels.VersionControl
{
    internal class VersionInVariantsViewViewModel : VersionViewModel
    {
        private readonly IWorkflowsContainer mWorkflowsContainer;
        private readonly DelayedOperationHelper mDelayedRefreshHelper;

        private readonly ObservableCollectionEx<StatusViewModel> mStatuses;
        private readonly ListCollectionView                      mStatusesCollectionView;

        /// <summary>
        /// For example, a VersionNumber of 3 gives "Version 3".
        /// </summary>
        public string Title => $"Version {Version.VersionNumber}";

        public System.ComponentModel.ICollectionView Statuses => mStatusesCollectionView;


        public VersionInVariantsViewViewModel(IItemTypeSystem itemTypeSystem,                                              
                                              IWorkflowsContainer workflowsContainer,
                                              IDispatcherService dispatcherService,
                                              IPreviewsGenerator previewsGenerator,
                                              IFolderBrowserDialog folderBrowserDialog,
                                              IVersionControlSystem versionControlSystem,
                                              IVideoPlayerPresenterService videoPlayerPresenterService,
                                              ILightboxPresenterService lightboxPresenterService,
                                              IModelsVisualizerPresenterService modelsVisualizerPresenterService,
                                              IBaseItem item,
                                              IVersionDetails versionDetails,
                                              IItemVersion version,
                                              CancellationToken cancellation) : base(itemTypeSystem, dispatcherService, previewsGenerator, folderBrowserDialog, versionControlSystem, lightboxPresenterService, videoPlayerPresenterService, modelsVisualizerPresenterService, item, versionDetails, version, cancellation)
        {
            mWorkflowsContainer       = workflowsContainer;
     
            // The raw collection stays private and only the sorted view is exposed, so bindings
            // see statuses in comparer order rather than insertion order.
            mStatuses       = new ObservableCollectionEx<StatusViewModel>();
            mStatusesCollectionView = new ListCollectionView(mStatuses);

            // The display order comes from StatusComparer, not from the order of
            // VersionDetails.Statuses.
            mStatusesCollectionView.CustomSort = new StatusComparer();

            // Refresh is passed as the operation, so each delayed operation performs a full status
            // rebuild.
            mDelayedRefreshHelper = new DelayedOperationHelper(Refresh);

            mItem.PropertyChanged += OnItemPropertyChangedEventHandler;
        }


        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            RefreshStatuses();
        }

        internal void Refresh() => RefreshStatuses();

        private void RefreshStatuses()
        {
            // Clearing before re-adding rebuilds the list from scratch, so entries never
            // accumulate across refreshes, and an empty VersionDetails.Statuses leaves the list
            // empty.
            mStatuses.Clear();

            foreach(var s in VersionDetails.Statuses)
                mStatuses.Add(new StatusViewModel(s, mWorkflowsContainer.GetWorkflowOrderingPriorityForStatus(s)));
        }

        
        private void OnItemPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only VersionStatuses changes trigger a rebuild. The delayed refresh is queued
            // through the dispatcher service's BeginInvoke rather than started inside the handler.
            if(e.PropertyName == "VersionStatuses")
                mDispatcherService.BeginInvoke(() => mDelayedRefreshHelper.StartDelayedOperation());
           
        }


        protected override void OnDispose()
        {
            base.OnDispose();

            // Unsubscribing drops the reference the item holds to this view model through the
            // handler.
            mItem.PropertyChanged -= OnItemPropertyChangedEventHandler;
        }
    }
}
