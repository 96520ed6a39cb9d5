/*
 * Keeps a list of studio templates and uses it as a filter over studios. A studio passes when any
 * selected template lists its Guid, or when no template is selected. Refresh reloads the templates
 * from the generation manager into an observable collection, and the UI binds to a sorted view
 * over that collection. The manager's TemplateAdded and TemplateRemoved events keep the list in
 * sync, with each change run through the dispatcher at idle. Every view model added to the
 * collection is hooked to IsSelectedChanged, so a selection change raises RequiredRefresh and the
 * owner can re-run the filter. Disposing cancels a pending load and unhooks all subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Data;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Services;
using Connecter.Threading;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class StudioTemplatesViewModel : Connecter.ViewModels.BaseViewModel, IStudioFilterViewModel
    {
        #region Fields
        
        /// <summary>
        /// Supplies every service exposed below, plus the studio list and the HideWindow/ShowWindow
        /// calls that the commands use.
        /// </summary>
        private readonly PreviewWithStudioGenerationViewModel mParent;
        
        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Copied once so LoadTemplates can still check it after OnDispose cancels the source and
        /// sets the field to null.
        /// </summary>
        private readonly CancellationToken mCancellationToken;
        
        private readonly ObservableCollectionEx<StudioTemplateViewModel> mTemplates;
        private readonly ListCollectionView mTemplatesCollectionView;
        
        #endregion Fields
        
        #region Constructors
        
        public StudioTemplatesViewModel(PreviewWithStudioGenerationViewModel parent)
        {
            mParent = parent;
            
            mTemplates = new ObservableCollectionEx<StudioTemplateViewModel>();
            // The UI binds to this view, which sorts with the shared IContainCreatedAtDescSorter
            // and leaves mTemplates in insertion order.
            mTemplatesCollectionView = new ListCollectionView(mTemplates);
            mTemplatesCollectionView.CustomSort = Connecter.ViewModels.IContainCreatedAtDescSorter.Instance;
            
            AddNewTemplateCommand = new DelegateCommand(AddNewTemplateCommandAction);
            ManageTemplatesCommand = new DelegateCommand(ManageTemplatesCommandAction);
            
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;
            
            // Both subscriptions are released in OnDispose; until then the manager holds a
            // reference to this instance.
            ItemPreviewWithStudioGenerationManager.TemplateAdded += OnTemplateAddedEventHandler;
            ItemPreviewWithStudioGenerationManager.TemplateRemoved += OnTemplateRemovedEventHandler;
            // Every Add to mTemplates goes through this handler, whether it comes from
            // LoadTemplates or from the TemplateAdded handler, and the handler attaches
            // IsSelectedChanged.
            mTemplates.CollectionChanged += OnTemplatesCollectionChangedEventHandler;
        }
        
        #endregion Constructors
        
        #region Properties
        
        /// <summary>
        /// These are read from the parent on each access rather than cached, so the parent's
        /// services must stay valid for this object's lifetime.
        /// </summary>
        internal Connecter.Services.IMessageDialog MessageDialog { get { return mParent.MessageDialog; } }
        internal Connecter.Services.IDispatcherService Dispatcher { get { return mParent.Dispatcher; } }
        internal Connecter.Services.ITextInputDialog TextInputDialog { get { return mParent.TextInputDialog; } }
        internal Connecter.IPopupNotificationsQueue PopupNotificationsQueue { get { return mParent.PopupNotificationsQueue; } }
        internal IManageStudioTemplatesPresenterService ManageStudioTemplatesPresenterService { get { return mParent.ManageStudioTemplatesPresenterService; } }
        internal IItemPreviewWithStudioGenerationManager ItemPreviewWithStudioGenerationManager { get { return mParent.ItemPreviewWithStudioGenerationManager; } }
        
        /// <summary>
        /// True once at least one template is selected, meaning PassesFilter is actually narrowing
        /// the studios.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return mTemplates.Any(t => t.IsSelected);
            }
        }
        
        public ICollectionView Templates
        {
            get
            {
                return mTemplatesCollectionView;
            }
        }
        
        /// <summary>
        /// A deferred query, so each enumeration sees the current selection.
        /// </summary>
        private IEnumerable<StudioTemplateViewModel> SelectedTemplates
        {
            get
            {
                return mTemplates.Where(t => t.IsSelected);
            }
        }
        
        #endregion Properties
        
        #region Commands
        
        public DelegateCommand AddNewTemplateCommand { get; private set; }
        
        private async void AddNewTemplateCommandAction()
        {
            // The window is hidden before anything else runs; the finally block shows it again on
            // every exit, including the early returns.
            mParent.HideWindow();
            
            try
            {
                var selectedStudios = mParent
                    .StudiosInternal
                    .Where(s => s.IsSelected)
                    .Select(s => s.Studio)
                    .ToArray();
                
                // Every studio selected in the parent goes into the new template, so at least one
                // selection is required.
                if (selectedStudios.IsEmpty())
                {
                    PopupNotificationsQueue.PushErrorNotification("Select studios first");
                    return;
                }
                
                var textInputDialogOptions = new TextInputDialogOptions("Give this template a name:");
                textInputDialogOptions.OKButtonCaption = "Add template";
                
                var dialogResult = await TextInputDialog.ShowDialogAsync(textInputDialogOptions);
                // Any choice other than OK is treated as a cancel and adds nothing.
                if (dialogResult.UserChoice != DialogUserChoice.OK)
                    return; // User canceled dialog
                
                var text = dialogResult.Text;
                if (text.IsNullOrEmpty())
                {
                    PopupNotificationsQueue.PushErrorNotification("Template name cannot be empty");
                    return;
                }
                
                // mTemplates is not changed here; the new item appears only if the manager raises
                // TemplateAdded, which OnTemplateAddedEventHandler handles.
                await ItemPreviewWithStudioGenerationManager.AddTemplateAsync(text, selectedStudios);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including dialog errors, ends here; an async
                // void method must not let exceptions escape.
                Log.Error(ex, "Error while loading templates");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
            finally
            {
                mParent.ShowWindow();
            }
        }
        
        public DelegateCommand ManageTemplatesCommand { get; private set; }
        
        private async void ManageTemplatesCommandAction()
        {
            // Checked before hiding the window, so the info dialog appears over the visible
            // parent.
            if (mTemplates.IsEmpty())
            {
                await MessageDialog.ShowInfoWithGotItButtonAsync("You don’t have any templates yet.\n\nClick on “Add new template” to get started.", "Got it");
                return;
            }
            
            mParent.HideWindow();
            
            try
            {
                // Passes a snapshot array of the underlying template models, not the view models.
                await ManageStudioTemplatesPresenterService.ShowAsync(mTemplates.Select(vm => vm.Template).ToArray());
            }
            finally
            {
                mParent.ShowWindow();
            }
        }
        
        #endregion Commands
        
        #region Methods
        
        /// <summary>
        /// Only the selection is cleared; the list of templates stays as it is.
        /// </summary>
        public void Reset()
        {
            foreach (var template in mTemplates)
            {
                template.IsSelected = false;
            }
        }
        
        /// <summary>
        /// The studio argument is ignored. The reload is fire-and-forget, so this returns before
        /// any templates are loaded.
        /// </summary>
        public void Refresh(IEnumerable<StudioViewModel> studioViewModels)
        {
            LoadTemplates();
        }
        
        /// <summary>
        /// Example: template A has Guids {g1, g2} and template B has {g3}, and both are selected. A
        /// studio with g3 passes and one with g4 fails; with nothing selected, both pass.
        /// </summary>
        public bool PassesFilter(StudioViewModel studioViewModel)
        {
            if (SelectedTemplates.Any())
                return SelectedTemplates.Any(t => t.Template.StudioGuids.Contains(studioViewModel.Studio.Guid));
            
            return true;
        }
        
        /// <summary>
        /// Serializes overlapping LoadTemplates calls so that one call's clear and adds cannot
        /// interleave with another's.
        /// </summary>
        private readonly AsyncLock mRefreshLock = new AsyncLock();
        
        private async void LoadTemplates()
        {
            try
            {
                using (await mRefreshLock.AcquireLockAsync())
                {
                    // Old view models are unhooked and disposed before Clear, because the
                    // CollectionChanged handler only acts on Add and would leave them subscribed.
                    DisposeViewModels();
                    mTemplates.Clear();
                    
                    var result = await ItemPreviewWithStudioGenerationManager.GetTemplatesAsync(mCancellationToken);
                    // If disposal happened during the await, this throws before the list is
                    // refilled; the throw is caught below.
                    mCancellationToken.ThrowIfCancellationRequested();
                    
                    // An unsuccessful result leaves the list empty and is neither logged nor
                    // reported to the user.
                    if (result.IsSuccessful)
                    {
                        foreach (var template in result.Templates)
                        {
                            mTemplates.Add(CreateStudioViewModel(template));
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation requested, ignore
            }
            catch (Exception ex)
            {
                // Other failures are only logged; the list may be left empty or partly filled.
                Log.Error(ex, "Error while refreshing templates");
            }
        }
        
        private void RaiseRequiredRefresh()
        {
            // Having no subscribers is allowed; the null-conditional call then does nothing.
            RequiredRefresh?.Invoke(this, EventArgs.Empty);
        }
        
        #endregion Methods
        
        #region ViewModels
        
        private StudioTemplateViewModel CreateStudioViewModel(IRenderWithStudioTemplate template)
        {
            return new StudioTemplateViewModel(Dispatcher, template);
        }
        
        private void DisposeViewModels()
        {
            foreach (var viewModel in mTemplates)
            {
                // Unhooked before disposal so a disposed item can no longer raise RequiredRefresh
                // through this handler.
                viewModel.IsSelectedChanged -= OnTemplateViewModelIsSelectedChangedEventHandler;
                viewModel.Dispose();
            }
        }
        
        #endregion ViewModels
        
        #region Event Handlers
        
        public event EventHandler RequiredRefresh;
        
        private void OnTemplateViewModelIsSelectedChangedEventHandler(object sender, EventArgs e)
        {
            RaiseRequiredRefresh();
        }
        
        private void OnTemplateAddedEventHandler(object sender, sybelio.SingleValueEventArgs<IRenderWithStudioTemplate> e)
        {
            // The add is deferred to the dispatcher's idle callback, so the bound collection is
            // changed there rather than on the thread that raised the event.
            Dispatcher.OnApplicationIdle(() =>
                mTemplates.Add(CreateStudioViewModel(e.Value))
            );
        }
        
        private void OnTemplateRemovedEventHandler(object sender, sybelio.SingleValueEventArgs<IRenderWithStudioTemplate> e)
        {
            Dispatcher.OnApplicationIdle(() =>
            {
                // Matched by reference identity, so only the same instance that was loaded is
                // found; an equal but separate object matches nothing and no change is made.
                var viewModel = mTemplates.FirstOrDefault(t => object.ReferenceEquals(t.Template, e.Value));
                if (viewModel != null)
                {
                    viewModel.IsSelectedChanged -= OnTemplateViewModelIsSelectedChangedEventHandler;
                    viewModel.Dispose();
                    
                    // Removal raises no unhook in OnTemplatesCollectionChangedEventHandler, which
                    // is why the handler was detached explicitly just above.
                    mTemplates.Remove(viewModel);
                }
            });
        }
        
        private void OnTemplatesCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled here; removals and Clear are cleaned up by the code that makes
            // them.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (StudioTemplateViewModel viewModel in e.NewItems)
                {
                    viewModel.IsSelectedChanged += OnTemplateViewModelIsSelectedChangedEventHandler;
                }
            }
        }
        
        #endregion Event Handlers
        
        #region Dispose
        
        /// <summary>
        /// Cancelling first lets an in-flight LoadTemplates stop at its cancellation check instead
        /// of refilling the list after disposal.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            
            // The null check lets a repeated call skip cancelling a source that is already
            // disposed.
            if (mCancellationTokenSource != null)
            {
                mCancellationTokenSource.Cancel();
                mCancellationTokenSource.Dispose();
                mCancellationTokenSource = null;
            }
            
            mTemplates.CollectionChanged -= OnTemplatesCollectionChangedEventHandler;
            ItemPreviewWithStudioGenerationManager.TemplateAdded -= OnTemplateAddedEventHandler;
            ItemPreviewWithStudioGenerationManager.TemplateRemoved -= OnTemplateRemovedEventHandler;
            
            // The remaining view models are disposed and unhooked but left in mTemplates.
            DisposeViewModels();
        }
        
        #endregion Dispose
    }
}
