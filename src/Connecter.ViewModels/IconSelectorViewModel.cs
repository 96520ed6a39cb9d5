/*
 * Runs a shared icon-picker panel. A SelectIconMessage opens it with a current icon ID, a default
 * icon ID and two callbacks. Picking an icon or the default sends the chosen ID and the
 * ApplyToSubCategories flag back through the message's OnIconSelected callback. Setting IsVisible
 * to false is the one close path: it runs the closed callback, rebuilds the list if icon events
 * arrived while the panel was open, and then clears the per-request state. Icon load and unload
 * events are queued on the dispatcher at idle priority, so the list is only rebuilt while the
 * panel is hidden.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Connecter.Composition;
    using Connecter.Messaging;
    using Connecter.Model;
    using Connecter.Services;
    using sybelio.Collections;
    using sybelio.ComponentModel;
    using sybelio.Presentation.WPF;
    using sybelio.Presentation.WPF.Commands;

    /// <summary>
    /// CreationPolicy.Shared makes the container give every importer the same instance. The
    /// per-request fields below are therefore reused across requests, and ResetState must clear
    /// them between requests.
    /// </summary>
    [ExportViewModel("IconSelectorViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class IconSelectorViewModel
       : BaseViewModel
    {
        private readonly IDispatcherService mDispatcher;
        private readonly IIconsProvider     mIconsProvider;

        /// <summary>
        /// Holds the OnIconSelected callback from the latest SelectIconMessage. It receives an icon
        /// ID and the current apply-to-children flag, and ResetState sets it back to null when the
        /// panel closes.
        /// </summary>
        private Action<string, bool> mChangeHandler;
        /// <summary>
        /// Holds the OnIconSelectorClosed callback from the latest message. The IsVisible setter
        /// calls it only when the panel goes from visible to hidden.
        /// </summary>
        private Action               mOnIconSelectorClosed;

        /// <summary>
        /// These two IDs come from the message and are compared in SelectCorrectIconInView to
        /// decide which entry, or the default, is highlighted.
        /// </summary>
        private string  mSelectedIconResourceID;
        private string  mDefaultIconResourceID;
        /// <summary>
        /// The icon event handlers set this when an event arrives while the panel is visible. The
        /// IsVisible setter checks it on close and rebuilds the list then instead of while the user
        /// is looking at it.
        /// </summary>
        private bool    mReloadIconsListOnClose;

        /// <summary>
        /// Code mutates this collection directly. The UI binds to it only through the
        /// ListCollectionView below, which wraps this same collection.
        /// </summary>
        private readonly ObservableCollectionEx<IconInfo>   mIconInfoList;
        private readonly ListCollectionView                 mIconInfoListCollectionView;
        private          bool                               mIsDefaultSelected;
        private          bool                               mIsVisible;
        private          bool                               mApplyToSubCategories;

        /// <summary>
        /// This geometry is looked up by the default icon ID when a request arrives. It is null
        /// when no application resource matches that key.
        /// </summary>
        public Geometry DefaultIcon { get; private set; }

        public ICollectionView IconInfoList
        {
            get { return this.mIconInfoListCollectionView; }
        }

        public bool IsDefaultSelected
        {
            get { return this.mIsDefaultSelected; }
            set
            {
                if (this.mIsDefaultSelected == value)
                {
                    return;
                }
                this.mIsDefaultSelected = value;
                this.OnPropertyChanged( "IsDefaultSelected" );
            }
        }

        public bool IsVisible
        {
            get { return this.mIsVisible; }
            // The setter only acts on a real change. For example, the constructor's IsVisible =
            // false meets the field's initial false, returns early, and does not run the close
            // sequence.
            set
            {
                if (this.mIsVisible == value)
                {
                    return;
                }
                this.mIsVisible = value;
                this.OnPropertyChanged( "IsVisible" );
                if (!this.mIsVisible)
                {
                    // The try/finally makes ResetState run even when the closed callback or the
                    // reload throws, so stale callbacks and IDs cannot leak into the next request.
                    try
                    {
                        if (this.mOnIconSelectorClosed != null)
                        {
                            this.mOnIconSelectorClosed();
                        }

                        if(this.mReloadIconsListOnClose)
                        {
                            // This rebuild was deferred by an icon event handler because the panel
                            // was open at the time.
                            this.ReloadIcons();
                        }
                    }
                    finally
                    {
                        this.ResetState();
                    }
                }
            }
        }

        public bool ApplyToSubCategories
        {
            get { return this.mApplyToSubCategories; }
            // Each change to the toggle is reported at once through the change handler, with the
            // request's selected ID, so the caller sees it without the user picking an icon.
            set
            {
                if(this.mApplyToSubCategories == value)
                {
                    return;
                }
                this.mApplyToSubCategories = value;
                this.OnPropertyChanged( "ApplyToSubCategories" );

                this.mChangeHandler( this.mSelectedIconResourceID, this.mApplyToSubCategories );
            }
        }

        #region SelectIconCommand
        private DelegateCommand<IconInfo> mSelectIconCommand;

        [System.Reflection.Obfuscation( Exclude = true )] 
        public ICommand SelectIconCommand
        {
            get { return this.mSelectIconCommand; }
        }

        /// <summary>
        /// The highlight is recomputed from the request's selected ID, the clicked entry's ID is
        /// reported with the current toggle, and the panel is then hidden. Hiding runs the close
        /// sequence and clears every highlight.
        /// </summary>
        private void SelectIconAction( IconInfo iconInfo )
        {
            this.SelectCorrectIconInView();

            this.mChangeHandler( iconInfo.IconResourceID, ApplyToSubCategories );

            this.IsVisible = false;
        }

        /// <summary>
        /// This always returns true, so the command is never disabled.
        /// </summary>
        private bool CanSelectIcon( IconInfo iconInfo )
        {
            return true;
        }
        #endregion //SelectIconCommand

        #region SelectDefaultIconCommand
        private DelegateCommand mSelectDefaultIconCommand;

        [System.Reflection.Obfuscation( Exclude = true )]
        public ICommand SelectDefaultIconCommand
        {
            get { return this.mSelectDefaultIconCommand; }
        }

        /// <summary>
        /// Any highlighted entry is cleared and the default flag is raised, so only the default
        /// shows as chosen. The default ID from the request is then reported before the panel
        /// closes.
        /// </summary>
        private void SelectDefaultIconAction()
        {
            IconInfo iconInfo = mIconInfoList.FirstOrDefault( i => i.IsSelected );

            if (iconInfo != null)
            {
                iconInfo.IsSelected = false;
            }

            this.IsDefaultSelected = true;

            this.mChangeHandler( this.mDefaultIconResourceID, ApplyToSubCategories );

            this.IsVisible = false;
        }

        private bool CanSelectDefaultIcon()
        {
            return true;
        }
        #endregion //SelectDefaultIconCommand


        #region CloseIconPanelCommand
        private DelegateCommand mCloseIconPanelCommand;

        [System.Reflection.Obfuscation( Exclude = true )] 
        public ICommand CloseIconPanelCommand
        {
            get { return this.mCloseIconPanelCommand; }
        }

        /// <summary>
        /// Closing this way reports no icon through the change handler. Only the closed callback
        /// and the reset run, through the IsVisible setter.
        /// </summary>
        private void CloseIconPanelAction()
        {
            this.IsVisible = false;
        }

        private bool CanCloseIconPanel()
        {
            return true;
        }
        #endregion //CloseIconPanelCommand

        #region IconInfo

        /// <summary>
        /// Each instance is one entry in the panel. IsSelected raises a change notification so the
        /// view can bind the highlight to it, and the other values are fixed once the entry is
        /// built.
        /// </summary>
        private class IconInfo : NotifyingPropertyChangeObject
        {
            private bool    mIsSelected;

            /// <summary>
            /// The icon is null when the key is missing from application resources, and the entry
            /// is still added. The display name defaults to an empty string.
            /// </summary>
            public static IconInfo FromAppResource( string iconResourceID, string displayName = "" )
            {
                return new IconInfo( iconResourceID, displayName, Application.Current.TryFindResource( iconResourceID ) as Geometry );
            }

            /// <summary>
            /// This factory is used for provider icons whose geometry is already loaded, so no
            /// resource lookup happens.
            /// </summary>
            public static IconInfo Create( string iconResourceID, Geometry geometry, string displayName = "" )
            {
                return new IconInfo( iconResourceID, displayName, geometry );
            }

            public string IconResourceID { get; private set; }

            public string DisplayName { get; private set; }

            public Geometry Icon { get; private set; }

            public bool IsSelected
            {
                get { return this.mIsSelected; }
                set
                {
                    if (this.mIsSelected == value)
                    {
                        return;
                    }
                    this.mIsSelected = value;
                    this.OnPropertyChanged( "IsSelected" );
                }
            }

            private IconInfo( string iconResourceID, string displayName, Geometry iconGeometry )
            {
                this.IconResourceID = iconResourceID;
                this.DisplayName    = displayName;
                this.Icon           = iconGeometry;
            }
        }

        #endregion //IconInfo

        #region IIconSelectorProvider

        /// <summary>
        /// The list and its view are built before the commands and the first population. Message
        /// and event handlers are registered last, so none can run against a missing list.
        /// </summary>
        [ImportingConstructor]
        public IconSelectorViewModel( IDispatcherService    dispatcher
                                    , IIconsProvider        iconsProvider
                                    , IMessageMediator      messageMediator )
        {
            this.mDispatcher    = dispatcher;
            this.mIconsProvider = iconsProvider;

            this.mIconInfoList          = new ObservableCollectionEx<IconInfo>();
            this.mIconInfoListCollectionView = new ListCollectionView( this.mIconInfoList );

            this.mSelectIconCommand       = new DelegateCommand<IconInfo>( this.SelectIconAction,       this.CanSelectIcon );
            this.mSelectDefaultIconCommand  = new DelegateCommand     ( this.SelectDefaultIconAction,  this.CanSelectDefaultIcon );
            this.mCloseIconPanelCommand   = new DelegateCommand     ( this.CloseIconPanelAction,   this.CanCloseIconPanel );

            this.PopulateIconInfoList();

            // The initial state shows the default as chosen and the panel as hidden, with no
            // request pending.
            this.IsDefaultSelected = true;
            this.IsVisible = false;

            // Requests to open the panel arrive through the mediator. Icon set changes arrive
            // through the static MessageBus.
            messageMediator.RegisterHandler<SelectIconMessage>( this.OnSelectIconMessageHandler );

            MessageBus.RegisterEventHandler<NewIconsLoaded>( this.OnNewIconsLoadedDomainEventHandler );
            MessageBus.RegisterEventHandler<IconsUnloaded>( this.OnIconsUnloadedDomainEventHandler );
        }

        /// <summary>
        /// The request IDs, both callbacks and all highlights are cleared here.
        /// mApplyToSubCategories and DefaultIcon are left as they are, and the next request
        /// overwrites them.
        /// </summary>
        private void ResetState()
        {
            this.mDefaultIconResourceID     = null;
            this.mSelectedIconResourceID    = null;
            this.mChangeHandler             = null;
            this.mOnIconSelectorClosed      = null;

            this.DeselectAllIcons();
        }

        private void DeselectAllIcons()
        {
            foreach (var iconInfo in this.mIconInfoList)
            {
                iconInfo.IsSelected = false;
            }

            // Clearing the default flag as well leaves neither a list entry nor the default
            // highlighted.
            this.IsDefaultSelected = false;
        }

        private void SelectCorrectIconInView()
        {
            // If a icon exists with the resourceID, then select it.
            // Otherwise select the defalt icon.
            IconInfo newIcon = this.mIconInfoList.FirstOrDefault( i => string.Equals( i.IconResourceID, this.mSelectedIconResourceID ) );

            // The old highlight is found before anything changes, so after this method at most one
            // entry stays selected. When the old and new entries are the same, that entry is
            // cleared and then selected again.
            IconInfo oldIcon = this.mIconInfoList.FirstOrDefault( i => i.IsSelected );

            if (oldIcon != null)
            {
                // Deselect the old icon.
                oldIcon.IsSelected = false;
            }

            if (newIcon != null)
            {
                // Select the new icon.
                newIcon.IsSelected = true;
                this.IsDefaultSelected = false;
                return;
            }

            // No entry matched the ID. The default is highlighted only when the selected ID equals
            // the default ID, and two null IDs also count as equal here. Otherwise nothing is
            // highlighted.
            if (this.mSelectedIconResourceID == this.mDefaultIconResourceID)
            {
                this.IsDefaultSelected = true;
            }
            else
            {
                this.IsDefaultSelected = false;
            }
        }

        private void ReloadIcons()
        {
            // The rebuild creates fresh IconInfo objects, so earlier IsSelected state is lost. The
            // 72 resource icons always come first, followed by the provider's custom icons.
            this.mIconInfoList.Clear();

            this.PopulateIconInfoList();
            this.LoadIconsFromProvider();
        }

        // Note: This is only here for input validation purposes.
        // If the icon list gets reloaded with a different set ( e.g. a new theme )
        // then these icons may not exist in the new set, and won't display/work correctly.
        private void PopulateIconInfoList()
        {
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon1" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon2" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon3" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon4" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon5" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon6" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon7" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon8" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon9" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon10" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon11" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon12" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon13" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon14" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon15" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon16" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon17" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon18" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon19" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon20" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon21" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon22" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon23" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon24" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon25" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon26" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon27" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon28" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon29" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon30" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon31" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon32" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon33" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon34" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon35" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon36" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon37" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon38" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon39" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon40" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon41" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon42" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon43" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon44" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon45" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon46" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon47" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon48" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon49" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon50" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon51" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon52" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon53" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon54" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon55" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon56" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon57" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon58" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon59" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon60" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon61" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon62" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon63" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon64" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon65" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon66" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon67" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon68" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon69" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon70" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon71" ) );
            this.mIconInfoList.Add( IconInfo.FromAppResource( "CategoryIcon72" ) );
        }

        private void LoadIconsFromProvider()
        {
            // This method is used to load our additional custom icons, preserving the order they were loaded in.
            // ( as the loaded icon set will be ordered alphabetically in the pack directory )
            foreach (IconData iconData in this.mIconsProvider.CustomIcons.OrderBy( d => d.Index ))
            {
                // Custom icons get no display name and use the provider's geometry rather than a
                // resource lookup.
                mIconInfoList.Add( IconInfo.Create( iconData.ID, iconData.Geometry ) );
            }
        }

        /// <summary>
        /// This handler is the only place that opens the panel. It copies the request's IDs and
        /// flags, looks up the default geometry, and highlights the current choice.
        /// </summary>
        private void OnSelectIconMessageHandler( SelectIconMessage message )
        {
            this.mDefaultIconResourceID  = message.DefaultIconID;
            this.mSelectedIconResourceID = message.SelectedIconID;

            this.DefaultIcon = Application.Current.TryFindResource( this.mDefaultIconResourceID ) as Geometry;

            // The field is written directly, and the property change is raised by hand. Going
            // through the setter would call mChangeHandler, which has not yet been assigned for
            // this request.
            this.mApplyToSubCategories = message.ApplyToChildren;
            this.OnPropertyChanged( "ApplyToSubCategories" );

            SelectCorrectIconInView();

            // Showing the panel only raises IsVisible. The setter's close sequence runs only when
            // the value is set to false.
            this.IsVisible = true;

            // The callbacks are stored after the panel is shown. Every later pick, toggle or close
            // uses these delegates until ResetState clears them.
            this.mChangeHandler = message.OnIconSelected;
            this.mOnIconSelectorClosed = message.OnIconSelectorClosed;
        }

        //Note: new icons were loaded while we were viewing the icon inspector
        //      which "may" prevent us from re-populating the list, so set a flag so that it happens when closed.
        //      if the inspector is closed, then just re-populate the list straight away.
        private void OnNewIconsLoadedDomainEventHandler( NewIconsLoaded evnt )
        {
            // The work is queued at ApplicationIdle priority and runs on the dispatcher. IsVisible
            // is therefore read when the queued work executes, not when the event was raised.
            this.mDispatcher.BeginInvoke(() =>
            {
                if (this.IsVisible)
                {
                    this.mReloadIconsListOnClose = true;
                    return;
                }

                this.ReloadIcons();

            }, DispatcherPriority.ApplicationIdle);
        }

        //Note: same comments in OnNewIconsLoadedDomainEventHandler()
        private void OnIconsUnloadedDomainEventHandler( IconsUnloaded evnt )
        {
            // This handler follows the same rule as the load handler: if the panel is open, the
            // rebuild is deferred to its close; otherwise the list is rebuilt immediately on the
            // dispatcher.
            this.mDispatcher.BeginInvoke(() =>
            {
                if (this.IsVisible)
                {
                    this.mReloadIconsListOnClose = true;
                    return;
                }

                this.ReloadIcons();

            }, DispatcherPriority.ApplicationIdle);
        }
        #endregion //IIconSelectorProvider
    }
}
