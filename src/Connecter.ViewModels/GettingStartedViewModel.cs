/*
 * Drives the getting-started tooltips through a single shared view model that the composition
 * container builds with its services. The constructor registers built-in tooltip objects with a
 * TooltipsCollection, naming for most of them the bool property on this class that shows it. It
 * then adds the imported tooltips and groups and starts the collection. The view binds to those
 * bool properties and to the close commands, and each close command clears its flag and stops the
 * matching tooltip type in the collection. A "ResetTooltips" message writes true to every
 * getting-started setting key through the same settings provider.
 */
namespace Connecter.ViewModels
{
    using Connecter.Messaging;
    using Connecter.Model;
    using Connecter.Components.ModelsVisualizer;
    using Connecter.Composition;
    using Connecter.Tooltips;
    using Connecter.ViewModels.Tooltips;
    using sybelio.Diagnostics;
    using sybelio.Presentation.WPF.Commands;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Windows.Input;

    /// <summary>
    /// The shared creation policy makes the container hand out one instance, so the tooltip
    /// collection and the ResetTooltips handler are set up once per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("GettingStartedViewModel")]
    internal class GettingStartedViewModel : BaseViewModel
    {
        #region Constructor

        /// <summary>
        /// ImportMany gathers every exported ITooltip and ITooltipGroup, and either sequence may be
        /// empty when none are exported.
        /// </summary>
        [ImportingConstructor]
        public GettingStartedViewModel(
            IMessageMediator messageMediator,
            IItemTypeSystem typeSystem,
            IComponentSettingsProvider settingsProvider,
            ICurrentStateService stateService,
            IItemsFiltersManager itemsFiltersManager,
            IModelsVisualizerPresenterService modelVisualizer,
            [ImportMany] IEnumerable<ITooltip> tooltips,
            [ImportMany] IEnumerable<ITooltipGroup> tooltipGroups)
        {
            // The commands are built before the try block, so the view's bindings have targets
            // even when tooltip setup throws.
            this.mCloseMainFiltersTooltipCommand = new DelegateCommand(new Action(this.CloseMainFiltersTooltipAction));
            this.mCloseShowFilesInSubfoldersTooltipCommand = new DelegateCommand(new Action(this.CloseShowFilesInSubfoldersTooltipAction));
            this.mCloseManageExternalFilesTooltipCommand = new DelegateCommand(new Action(this.CloseManageExternalFilesTooltipAction));
            this.mCloseSaveItemsFiltersTooptipCommand = new DelegateCommand(new Action(this.CloseSaveItemsFiltersTooptipAction));
            this.mPlayManageExternalFilesTooltipVideoCommand = new DelegateCommand(new Action(this.PlayManageExternalFilesTooltipVideoAction));
            this.CloseIntersetTagsTooltipCommand = new DelegateCommand(new Action(this.CloseIntersetTagsTooltipCommandAction));

            mSettingsProvider = settingsProvider;
            // The collection receives this view model and the settings provider, and the property
            // names passed to it later refer to properties on this instance.
            this.mTooltips = new ViewModels.Tooltips.TooltipsCollection(this, this.mSettingsProvider);

            // The handler is registered outside the try, so a reset can still be requested if
            // tooltip setup fails.
            messageMediator.RegisterHandler("ResetTooltips", this.ResetTooltips);

            try
            {
                // The provider is scoped to "GettingStarted" before any tooltip is added, and the
                // collection below works through this same provider.
                this.mSettingsProvider.Initialize("GettingStarted");
                
                // Each built-in tooltip is paired with the name of the bool property that shows
                // it, for example ManageExternalFilesTooltip with
                // IsManageExternalFilesTooltipVisible.
                mTooltips.AddIfNotViewed(new ViewModels.Tooltips.ManageExternalFilesTooltip(), nameof(IsManageExternalFilesTooltipVisible));
                mTooltips.AddIfNotViewed(new ViewModels.Tooltips.SaveItemsFilterTooltip(messageMediator, itemsFiltersManager), nameof(IsSaveItemsFiltersTooptipVisible));
                mTooltips.AddIfNotViewed(new ViewModels.Tooltips.ShowFilesInSubfoldersTooltip(stateService), nameof(IsItemsPanelShowFilesInSubfoldersButtonTooltipVisible));
                mTooltips.AddIfNotViewed(new ViewModels.Tooltips.ModelitemsFiltersTooltip(typeSystem, messageMediator, stateService), nameof(IsItemFiltersPanelModelFiltersTooltipVisible));
                // This tooltip and the next one pass null, so no property on this view model is
                // tied to them.
                mTooltips.AddIfNotViewed(new ViewModels.Tooltips.Open3dFileInConneterTooltip(stateService, messageMediator, modelVisualizer), null);
                mTooltips.AddIfNotViewed(new ViewModels.Tooltips.DragAndDropMaxFileTooltip(stateService, messageMediator), null);
                mTooltips.AddIfNotViewed(new ViewModels.Tooltips.IntersectTagsTooltip(stateService), nameof(ShowIntersetTagsTooltip));

                // Imported tooltips and then groups are added after the built-in ones, and
                // StartTooltips runs only once the full set is in place.
                mTooltips.AddNonViewedTooltips(tooltips);
                mTooltips.AddGroups(tooltipGroups);

                mTooltips.StartTooltips();
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so construction still completes. Tooltips
                // added before the failure stay in the collection, and StartTooltips may not have
                // run.
                Log.Error(e, "Error while intializing tooltips");
            }
        }

        #endregion

        #region Intersect tags tooltip

        /// <summary>
        /// This is the bound flag for the intersect-tags tooltip, and the collection can reach it
        /// through the name registered in the constructor.
        /// </summary>
        public bool ShowIntersetTagsTooltip
        {
            get => this.mShowIntersetTagsTooltip;
            set
            {
                // The equality guard means PropertyChanged fires only on a real change. The other
                // visibility properties follow the same pattern.
                if (this.mShowIntersetTagsTooltip == value)
                {
                    return;
                }
                this.mShowIntersetTagsTooltip = value;
                this.OnPropertyChanged(nameof(ShowIntersetTagsTooltip));
            }
        }
        private readonly TooltipsCollection mTooltips;
        private readonly IComponentSettingsProvider mSettingsProvider;
        private bool mShowIntersetTagsTooltip;

        public DelegateCommand CloseIntersetTagsTooltipCommand { get; private set; }

        /// <summary>
        /// The flag is hidden first, and then every IntersectTagsTooltip entry is stopped in the
        /// collection by its type.
        /// </summary>
        private void CloseIntersetTagsTooltipCommandAction()
        {
            ShowIntersetTagsTooltip = false;
            this.mTooltips.StopTooltipWithType<IntersectTagsTooltip>();
        }

        #endregion

        #region Filtering tooltip

        public bool IsItemsPanelShowFilesInSubfoldersButtonTooltipVisible
        {
            get => this.mIsItemsPanelShowFilesInSubfoldersButtonTooltipVisible;
            set
            {
                if (this.mIsItemsPanelShowFilesInSubfoldersButtonTooltipVisible == value)
                {
                    return;
                }
                this.mIsItemsPanelShowFilesInSubfoldersButtonTooltipVisible = value;
                OnPropertyChanged(nameof(IsItemsPanelShowFilesInSubfoldersButtonTooltipVisible));
            }
        }
        
        /// <summary>
        /// ModelitemsFiltersTooltip shows this property, and CloseMainFiltersTooltipCommand clears
        /// it, even though that command's name differs from this property's.
        /// </summary>
        public bool IsItemFiltersPanelModelFiltersTooltipVisible
        {
            get => this.mIsItemFiltersPanelModelFiltersTooltipVisible;
            set
            {
                if (this.mIsItemFiltersPanelModelFiltersTooltipVisible == value)
                {
                    return;
                }
                this.mIsItemFiltersPanelModelFiltersTooltipVisible = value;
                OnPropertyChanged(nameof(IsItemFiltersPanelModelFiltersTooltipVisible));
            }
        }

        public bool IsManageExternalFilesTooltipVisible
        {
            get => this.mIsManageExternalFilesTooltipVisible;
            set
            {
                if (this.mIsManageExternalFilesTooltipVisible == value)
                {
                    return;
                }
                this.mIsManageExternalFilesTooltipVisible = value;
                OnPropertyChanged(nameof(IsManageExternalFilesTooltipVisible));
            }
        }
        
        public bool IsSaveItemsFiltersTooptipVisible
        {
            get => this.mIsSaveItemsFiltersTooptipVisible;
            set
            {
                if (this.mIsSaveItemsFiltersTooptipVisible == value) return;
                this.mIsSaveItemsFiltersTooptipVisible = value;
                OnPropertyChanged(nameof(IsSaveItemsFiltersTooptipVisible));
            }
        }

        /// <summary>
        /// The commands are exposed as ICommand for binding, and their backing DelegateCommand
        /// fields are assigned once in the constructor.
        /// </summary>
        public ICommand CloseShowFilesInSubfoldersTooltipCommand => this.mCloseShowFilesInSubfoldersTooltipCommand;
        public ICommand CloseMainFiltersTooltipCommand => this.mCloseMainFiltersTooltipCommand;
        public ICommand CloseManageExternalFilesTooltipCommand => this.mCloseManageExternalFilesTooltipCommand;
        public ICommand CloseSaveItemsFiltersTooptipCommand => this.mCloseSaveItemsFiltersTooptipCommand;
        public ICommand PlayManageExternalFilesTooltipVideoCommand => this.mPlayManageExternalFilesTooltipVideoCommand;

        private bool mIsItemsPanelShowFilesInSubfoldersButtonTooltipVisible;
        private bool mIsItemFiltersPanelModelFiltersTooltipVisible;
        private bool mIsManageExternalFilesTooltipVisible;
        private bool mIsSaveItemsFiltersTooptipVisible;
        private DelegateCommand mCloseShowFilesInSubfoldersTooltipCommand;
        private DelegateCommand mCloseMainFiltersTooltipCommand;
        private DelegateCommand mCloseManageExternalFilesTooltipCommand;
        private DelegateCommand mCloseSaveItemsFiltersTooptipCommand;
        private DelegateCommand mPlayManageExternalFilesTooltipVideoCommand;

        private void CloseShowFilesInSubfoldersTooltipAction()
        {
            this.IsItemsPanelShowFilesInSubfoldersButtonTooltipVisible = false;
            this.mTooltips.StopTooltipWithType<ShowFilesInSubfoldersTooltip>();
        }

        private void CloseMainFiltersTooltipAction()
        {
            this.IsItemFiltersPanelModelFiltersTooltipVisible = false;
            this.mTooltips.StopTooltipWithType<ModelitemsFiltersTooltip>();
        }

        private void CloseManageExternalFilesTooltipAction()
        {
            this.IsManageExternalFilesTooltipVisible = false;
            this.mTooltips.StopTooltipWithType<ManageExternalFilesTooltip>();
        }

        private void CloseSaveItemsFiltersTooptipAction()
        {
            this.IsSaveItemsFiltersTooptipVisible = false;
            this.mTooltips.StopTooltipWithType<SaveItemsFilterTooltip>();
        }

        /// <summary>
        /// This opens a fixed web address through WindowsUtils.TryOpenUrl and leaves the tooltip
        /// flags and the collection unchanged.
        /// </summary>
        private void PlayManageExternalFilesTooltipVideoAction()
        {
            WindowsUtils.TryOpenUrl("https://www.youtube.com/watch?v=OdWmhLKtN6k&ab_channel=Connecter");
        }

        private void ResetTooltips()
        {
            try
            {
                // Reflection collects the value of every public ushort constant on
                // GettingStartedSettingKeys, so a constant added there is included in the reset
                // with no change here.
                IEnumerable<ushort> keys = typeof(GettingStartedSettingKeys).GetAllPublicConstantValues<ushort>();

                foreach (var current in keys)
                {
                    // Each key is set to true. This method only writes settings and doesn't call
                    // StartTooltips or change any visibility property.
                    this.mSettingsProvider.SetBoolValue(current, true);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so keys written before a failure keep their new
                // value.
                Log.Error(e, "Error while resettings all tooltips");
            }
        }



        #endregion
    }
}
