/*
 * Wraps one plugin filter entry for display, mirroring its active state, validity, item count and
 * icon into bindable properties. Services and the plugin come from the containing dynamic filter
 * view model, which is also told when the entry is activated, deactivated or changes visibility.
 * Property changes raised by the entry are not applied inside the event; they are queued on the
 * dispatcher to run when the application is idle. The subscription made in the constructor is
 * removed in OnDispose.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Connecter.Input;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.ViewModels
{
    internal class DynamicFilterEntryViewModel : FilterViewModelBase
    {
        internal IDispatcherService Dispatcher
        {
            get { return mContainingVM.Dispatcher; }
        }

        internal IKeyboardService KeyboardService
        {
            get { return mContainingVM.KeyboardService; }
        }

        internal IDynamicItemsFilterPlugin DynamicFilter
        {
            get { return mContainingVM.DynamicFilter; }
        }

        public IDynamicFilterPluginEntry Entry { get; private set; }

        public override bool IsActive
        {
            get { return Entry.IsActive; }
            set
            {
                // While the drop-down is open the setter ignores every change, Control-clicks
                // included.
                if (IsDropDownOpen)
                {
                    return;
                }
                // A Control-click ignores the requested value and switches to solo mode, where
                // this entry alone becomes active.
                if (KeyboardService.IsControlActive())
                {
                    if (Entry.IsActive)
                    {
                        // If this entry is the only active one, a Control-click restores all
                        // entries. For example, with A active and B and C inactive, a
                        // Control-click on A activates A, B and C.
                        var activeEntriesCount = DynamicFilter.DynamicEntries.Where(e => e.IsActive).Count();
                        if (activeEntriesCount == 1)
                        {
                            DynamicFilter.ActivateAllEntries();
                            return;
                        }
                    }
                    DynamicFilter.ActivateSingleEntry(Entry);
                    return;
                }
                // On a normal click, nothing happens if the entry already has the requested state,
                // so no redundant activate call or notification reaches the containing view model.
                if (Entry.IsActive == value)
                {
                    return;
                }
                if (value)
                {
                    // The entry changes first and the containing view model is told afterwards, so
                    // a handler reading Entry.IsActive sees the new state.
                    Entry.Activate();
                    mContainingVM.EntryActivated(this);
                }
                else
                {
                    Entry.Deactivate();
                    mContainingVM.EntryDeactivated(this);
                }
            }
        }

        //IconData

        private readonly DynamicItemsFilterViewModelBase mContainingVM;

        private Geometry mIconGeometry;
        public Geometry IconGeometry
        {
            get { return mIconGeometry; }
            private set
            {
                if (mIconGeometry == value)
                {
                    return;
                }
                mIconGeometry = value;
                OnPropertyChanged("IconGeometry");
            }
        }

        private SolidColorBrush mIconColor;
        public SolidColorBrush IconColor
        {
            get { return mIconColor; }
            private set
            {
                if (mIconColor == value)
                {
                    return;
                }
                mIconColor = value;
                OnPropertyChanged("IconColor");
            }
        }

        private SolidColorBrush mIconBackgroundColor;
        public SolidColorBrush IconBackgroundColor
        {
            get { return mIconBackgroundColor; }
            private set
            {
                if (mIconBackgroundColor == value)
                {
                    return;
                }
                mIconBackgroundColor = value;
                OnPropertyChanged("IconBackgroundColor");
            }
        }

        private Thickness mIconInBorderMargin;
        public Thickness IconInBorderMargin
        {
            get { return mIconInBorderMargin; }
            set
            {
                if (mIconInBorderMargin == value)
                {
                    return;
                }
                mIconInBorderMargin = value;
                OnPropertyChanged("IconInBorderMargin");
            }
        }

        public DynamicFilterEntryViewModel(IDynamicFilterPluginEntry entry, DynamicItemsFilterViewModelBase containingVM)
        {
            mContainingVM = containingVM;
            Entry = entry;

            Entry.PropertyChanged += OnEntryPropertyChangedEventHandler;
            IsVisible = entry.IsValid;
            OrderingPriority = entry.OrderingPriority;

            RefreshDisplayName();
            RefreshIconData();
        }

        private void RefreshDisplayName()
        {
            // The count is appended only when there is at least one item. For example, a name of
            // 'Mail' with 3 items shows 'Mail (3)', and with 0 items shows 'Mail'.
            DisplayName = Entry.ItemsCount < 1
                              ? Entry.DisplayName
                              : string.Format("{0} ({1})", Entry.DisplayName, Entry.ItemsCount);
        }

        private void RefreshIconData()
        {
            // With no icon data, the previous icon values stay as they were.
            if (Entry.IconData != null)
            {
                IconGeometry = Entry.IconData.Icon;
                // New brushes are created on each refresh, and the setters compare by reference,
                // so these assignments always raise change notifications.
                IconColor = new SolidColorBrush(Entry.IconData.Color);
                IconBackgroundColor = new SolidColorBrush(Entry.IconData.BackgroundColor);
                // The 1-pixel margin is applied only when the background colour is not
                // transparent.
                if (IconBackgroundColor.Color != Colors.Transparent)
                {
                    IconInBorderMargin = new Thickness(1);
                }
            }
        }

        private void OnEntryPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
            {
                // Validity maps onto IsVisible, and only then is the containing view model told,
                // so it sees the updated visibility.
                Dispatcher.OnApplicationIdle(() =>
                {
                    IsVisible = Entry.IsValid;
                    mContainingVM.EntryVisibilityChanged(this);
                });
            }
            else if (e.PropertyName == "IsActive")
            {
                // The getter already reads Entry.IsActive, so a change notification is all that is
                // needed.
                Dispatcher.OnApplicationIdle(() =>
                {
                    OnPropertyChanged("IsActive");
                });
            }
            else if (e.PropertyName == "ItemsCount")
            {
                Dispatcher.OnApplicationIdle(() =>
                {
                    RefreshDisplayName();
                });
            }
            else if (e.PropertyName == "IconData")
            {
                Dispatcher.OnApplicationIdle(() =>
                {
                    RefreshIconData();
                });
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Unsubscribing keeps the entry's event from holding this view model and from running
            // the handler after disposal.
            Entry.PropertyChanged -= OnEntryPropertyChangedEventHandler;
        }
    }
}
