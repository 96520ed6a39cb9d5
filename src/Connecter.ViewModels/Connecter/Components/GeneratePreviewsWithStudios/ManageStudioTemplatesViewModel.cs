/*
 * Backs a window for editing a set of studio templates. Initialize wraps each incoming template in
 * a StudioTemplateViewModel and shows them through a sorted view. Removal requests are queued
 * rather than applied, and new names stay on the item view models until saved. SaveCommand sends
 * the queued removals and then the renames to the generation manager, and closes the window.
 * Closing without saving discards every item's pending edits, and disposal cancels the token
 * checked by Initialize and disposes the remaining items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using sybelio.Collections;
using Connecter.Composition;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Services;
using Connecter.ViewModels;
using System.Windows.Data;
using System.ComponentModel;
using Connecter;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageStudioTemplatesViewModel")]
    internal class ManageStudioTemplatesViewModel : WindowAwareViewModelBase, IInitializableViewModel<IEnumerable<IRenderWithStudioTemplate>>
    {
        /// <summary>
        /// The manager is only asked to remove these templates when a save runs.
        /// </summary>
        private readonly List<IRenderWithStudioTemplate> mRemovedTemplates = new List<IRenderWithStudioTemplate>();
        private CancellationTokenSource mCancellationTokenSource;
        private readonly CancellationToken mCancellationToken;
        /// <summary>
        /// Set before anything is awaited, so a later OnWindowClosing keeps the edits being saved
        /// instead of discarding them.
        /// </summary>
        private bool mHasSavedChanged;
        private readonly ObservableCollectionEx<StudioTemplateViewModel> mTemplates;
        private readonly ListCollectionView mTemplatesCollectionView;

        [ImportingConstructor]
        public ManageStudioTemplatesViewModel(
			IDispatcherService dispatcher,
			IPopupNotificationsQueue ppopupNotificationsQueue,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
        {
			Dispatcher = dispatcher;
			PpopupNotificationsQueue = ppopupNotificationsQueue;
            ItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;
            SaveCommand = new DelegateCommand(SaveCommandAction);
            mTemplates = new ObservableCollectionEx<StudioTemplateViewModel>();

            mTemplatesCollectionView = new ListCollectionView(mTemplates);
            // Sorting lives on the view, so mTemplates keeps insertion order while the bound UI
            // sees it sorted.
            mTemplatesCollectionView.CustomSort = IContainCreatedAtDescSorter.Instance;

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;
        }

        internal IDispatcherService Dispatcher { get; private set; }

        internal IPopupNotificationsQueue PpopupNotificationsQueue { get; private set; }

        internal IItemPreviewWithStudioGenerationManager ItemPreviewWithStudioGenerationManager { get; private set; }

        public ICollectionView Templates
        {
            get { return mTemplatesCollectionView; }
        }

		public DelegateCommand SaveCommand { get; private set; }

        /// <summary>
        /// Removals run before renames, each awaited in turn. A failure on one template is logged
        /// and the loop continues, and the window closes either way.
        /// </summary>
        private async void SaveCommandAction()
        {
            mHasSavedChanged = true;

            try
            {
                foreach (var template in mRemovedTemplates)
                {
                    // Handling the removed ones is fait acompli, so no need to exit if anything goes wrong
                    try
                    {
                        await ItemPreviewWithStudioGenerationManager
                            .RemoveTemplateAsync(template);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while removing template");
                    }
                }

                // Only items whose edited Name differs from the template's Name are renamed, using
                // an ordinal, case-sensitive comparison. For example, changing "A" to "a" counts
                // as a rename.
                foreach (var template in mTemplates.Where(i => !String.Equals(i.Name, i.Template.Name)))
                {
                    try
                    {
						// Handling a rename can result in a no-op so no need to exit if anything goes wrong
						await ItemPreviewWithStudioGenerationManager
                            .RenameTemplateAsync(template.Template, template.Name);
					}
					catch (Exception ex)
					{
                        Log.Error(ex, "Error while renaming template");
                        template.DiscardChanges();
					}
				}
			}
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving changes");
            }

            CloseWindow();
        }

        public void Initialize(IEnumerable<IRenderWithStudioTemplate> templates)
        {
            try
            {
                // OnDispose cancels this token, so calling Initialize after disposal throws here,
                // and the catch below turns it into a no-op.
                mCancellationToken.ThrowIfCancellationRequested();
                
				foreach(var t in templates)
                {
                    var templateViewModel = new StudioTemplateViewModel(Dispatcher, t);
                    templateViewModel.RemoveRequested += OnRemoveRequestedEventHandler;
                    mTemplates.Add(templateViewModel);
                }
			}
			catch (OperationCanceledException)
			{
				// Ignored
			}
			catch (Exception ex)
			{
				// Templates added before the failure stay in the collection, while the window is
				// asked to close and an error popup is queued.
				Log.Error(ex, "Error while loading templates");
				RaiseCloseRequest();
				PpopupNotificationsQueue.PushUnexpectedErrorOccured();
			}
		}

		public override bool OnWindowClosing()
		{
			// Returning true never blocks the close; unsaved edits are only discarded.
			if (!mHasSavedChanged)
			{
                foreach (var template in mTemplates)
                {
                    template.DiscardChanges();
                }
			}

			return true;
		}

		private void DisposeViewModels()
		{
			foreach (var template in mTemplates)
			{
                template.RemoveRequested -= OnRemoveRequestedEventHandler;
                template.Dispose();
            }
		}

        private void OnRemoveRequestedEventHandler(object sender, EventArgs e)
        {
            // The cast throws if the sender is not a StudioTemplateViewModel. Unhooking and
            // disposing here keeps DisposeViewModels, which walks mTemplates, from touching the
            // item again.
            var viewmodel = (StudioTemplateViewModel)sender;
            mRemovedTemplates.Add(viewmodel.Template);

            viewmodel.RemoveRequested -= OnRemoveRequestedEventHandler;
            viewmodel.Dispose();
            mTemplates.Remove(viewmodel);
        }

        protected override void OnDispose()
		{
			base.OnDispose();

			// Nulling the field makes a repeated OnDispose skip the token source.
			if (mCancellationTokenSource != null)
			{
				mCancellationTokenSource.Cancel();
				mCancellationTokenSource.Dispose();
				mCancellationTokenSource = null;
			}

            DisposeViewModels();
		}
	}
}
