/*
 * Drives the tooltip shown beside the main filter drop-down in response to mediator messages. A
 * show message naming the main filter or one of its sub-filters opens the drop-down, highlights
 * the border of one of the two tooltip areas, and stores the message text and URL. A show message
 * for any other filter, a matching close message, or the close command hides the tooltip. Hiding
 * clears the message, both area flags and the remembered filter ID, and closes the drop-down. The
 * close command also broadcasts a closed message for the remembered filter.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Connecter.Messaging;
using Connecter.Tooltips;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    internal class ItemsFiltersTooltipsViewModel : BaseViewModel
    {
        private readonly MainItemsFilterViewModel mFilterVM;
        /// <summary>
        /// Shared highlight brush: the active area gets it, and the other area gets a transparent
        /// brush.
        /// </summary>
        private static readonly Brush DefaultTooltipBorderBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FF5871D4"));
        
        //Filters Messaging & Tooltips handling zone
        private readonly IMessageMediator mMessageMediator;

        /// <summary>
        /// ID of the filter whose tooltip is shown. It is set when a show message is accepted and
        /// cleared on hide, so the close command knows which filter to report.
        /// </summary>
        private string mFilterID;

        private bool mIsTooltipVisible;
        public bool IsTooltipVisible
        {
            get { return mIsTooltipVisible; }
            set
            {
                if (mIsTooltipVisible == value)
                {
                    return;
                }
                mIsTooltipVisible = value;
                OnPropertyChanged("IsTooltipVisible");
                // Runs only on a real change, so hiding a tooltip that is already hidden does not
                // close the drop-down again.
                OnIsTooltipVisibleChanged();
            }
        }
        
        private void OnIsTooltipVisibleChanged()
        {
            if (!mIsTooltipVisible)
            {
                TooltipMessage = null;
                IsEntriesTooltipVisible = false;
                IsSubfildersTooltipVisible = false;
                mFilterID = null;
                //close the filtering menu
                mFilterVM.IsDropDownOpen = false;
            }
        }

        private bool mIsEntriesTooltipVisible;
        public bool IsEntriesTooltipVisible
        {
            get { return mIsEntriesTooltipVisible; }
            set
            {
                if (mIsEntriesTooltipVisible == value)
                {
                    return;
                }
                mIsEntriesTooltipVisible = value;
                OnPropertyChanged("IsEntriesTooltipVisible");
                OnIsEntriesTooltipVisibleChanged(mIsEntriesTooltipVisible);
            }
        }

        private void OnIsEntriesTooltipVisibleChanged(bool newValue)
        {
            // Only showing an area swaps the brushes; turning it off leaves them as they are until
            // another area is shown.
            if (newValue)
            {
                EntriesTooltipBorderBrush = DefaultTooltipBorderBrush;
                SubfiltersTooltipBorderBrush = Brushes.Transparent;
            }
        }

        private bool mIsSubfildersTooltipVisible;
        public bool IsSubfildersTooltipVisible
        {
            get { return mIsSubfildersTooltipVisible; }
            set
            {
                if (mIsSubfildersTooltipVisible == value)
                {
                    return;
                }
                mIsSubfildersTooltipVisible = value;
                OnPropertyChanged("IsSubfildersTooltipVisible");
                OnIsSubfildersTooltipVisibleChanged(mIsSubfildersTooltipVisible);
            }
        }

        private void OnIsSubfildersTooltipVisibleChanged(bool newValue)
        {
            if (newValue)
            {
                EntriesTooltipBorderBrush = Brushes.Transparent;
                SubfiltersTooltipBorderBrush = DefaultTooltipBorderBrush;
            }
        }

        /// <summary>
        /// Both borders start highlighted until one area is shown.
        /// </summary>
        private Brush mEntriesTooltipBorderBrush = DefaultTooltipBorderBrush;
        public Brush EntriesTooltipBorderBrush
        {
            get { return mEntriesTooltipBorderBrush; }
            set
            {
                if (mEntriesTooltipBorderBrush == value)
                {
                    return;
                }
                mEntriesTooltipBorderBrush = value;
                OnPropertyChanged("EntriesTooltipBorderBrush");
            }
        }

        private Brush mSubfiltersTooltipBorderBrush = DefaultTooltipBorderBrush;
        public Brush SubfiltersTooltipBorderBrush
        {
            get { return mSubfiltersTooltipBorderBrush; }
            set
            {
                if (mSubfiltersTooltipBorderBrush == value)
                {
                    return;
                }
                mSubfiltersTooltipBorderBrush = value;
                OnPropertyChanged("SubfiltersTooltipBorderBrush");
            }
        }

        private string mTooltipMessage;
        public string TooltipMessage
        {
            get { return mTooltipMessage; }
            set
            {
                if (string.Equals(mTooltipMessage, value))
                {
                    return;
                }
                mTooltipMessage = value;
                OnPropertyChanged("TooltipMessage");
            }
        }

        private string mTooltipUrl;
        public string TooltipUrl
        {
            get { return mTooltipUrl; }
            set
            {
                if (string.Equals(mTooltipUrl, value))
                {
                    return;
                }
                mTooltipUrl = value;
                OnPropertyChanged("TooltipUrl");
            }
        }

        public DelegateCommand CloseMainFilterTooltipCommand { get; private set; }

        private void CloseMainFilterTooltipCommandAction()
        {
            // The closed message is sent only while a filter ID is remembered, and before hiding,
            // because hiding clears mFilterID.
            if (StringUtil.IsNotNullOrEmpty(mFilterID))
            {
                mMessageMediator.SendMessageAsync(new MainFiltersTooltipClosedMessage(mFilterID));
            }
            IsTooltipVisible = false;
        }

        public ItemsFiltersTooltipsViewModel(MainItemsFilterViewModel filterVM, IMessageMediator messageMediator)
        {
            mMessageMediator = messageMediator;
            mFilterVM = filterVM;
            CloseMainFilterTooltipCommand = new DelegateCommand(CloseMainFilterTooltipCommandAction);
            mMessageMediator.RegisterHandler<CloseFilterTooltipMessage>(OnCloseFilterTooltipMessageHandler);
            mMessageMediator.RegisterHandler<ShowMainFilterTooltipMessage>(OnShowMainFiltersTooltipMessageHandler);
        }

        private bool ContainsFilterWithID(string filterID)
        {
            // Matches the main filter's ID or any sub-filter's ID. For example, with main filter
            // 'A' and sub-filters 'B' and 'C', IDs A, B and C match while 'D' does not.
            return string.Equals(filterID, mFilterVM.Filter.ID) || mFilterVM.DynamicFiltersCollectionViewModel.DynamicFiltersInternal.Any(vm => string.Equals(vm.Filter.ID, filterID));
        }

        private void OnCloseFilterTooltipMessageHandler(CloseFilterTooltipMessage message)
        {
            if (ContainsFilterWithID(message.FilterID))
            {
                IsTooltipVisible = false;
            }
        }

        private void OnShowMainFiltersTooltipMessageHandler(ShowMainFilterTooltipMessage message)
        {
            if (ContainsFilterWithID(message.FilterID))
            {
                // The main filter's ID selects the entries area, and any sub-filter's ID selects
                // the subfilters area.
                if (message.FilterID == mFilterVM.Filter.ID)
                {
                    IsEntriesTooltipVisible = true;
                }
                else
                {
                    IsSubfildersTooltipVisible = true;
                }
                // If the tooltip was already visible, no hide logic runs, so the new message
                // simply replaces the text, URL and remembered ID.
                IsTooltipVisible = true;
                mFilterID = message.FilterID;
                //open the filtering menu
                mFilterVM.IsDropDownOpen = true;
                TooltipMessage = message.Messsage;
                TooltipUrl = message.Url;
            }
            else
            {
                // A show message for some other filter hides this tooltip, so it closes when
                // another filter's tooltip is requested.
                IsTooltipVisible = false;
            }
        }
    }
}
