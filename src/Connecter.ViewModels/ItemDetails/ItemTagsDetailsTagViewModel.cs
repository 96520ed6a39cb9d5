/*
 * Presents one tag in an item's tag details list: its name, an icon geometry and brush, and a
 * command that makes this tag the selected one. The icon provider, dispatcher and selection state
 * all come from the parent view model, so they are shared with it. The constructor subscribes to
 * the tag's PropertyChanged and OnDispose unsubscribes, so the view model must be disposed to
 * remove the tag's reference to it. Changes to the tag's DisplayData and Name are passed to the UI
 * through the dispatcher when the system is idle.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ItemDetails
{
    /// <summary>
    ///     View model for a <see cref="ITag" />.
    /// </summary>
    internal class ItemTagsDetailsTagViewModel : BaseViewModel
    {
        #region Constructor

        public ItemTagsDetailsTagViewModel(ItemTagsDetailsViewModel parent, ITag tag)
        {
            this.mParent = parent;
            this.mTag = tag;
            this.mSelectTagCommand = new DelegateCommand(this.SelectTagAction);

            this.mTag.PropertyChanged += this.OnTagPropertyChangedEventHandler;

            // Syncing once during construction means Icon and IconBrush have values as soon as the
            // constructor returns, without waiting for a tag change.
            this.SyncDisplayDataWithTag();
        }

        private void SyncDisplayDataWithTag()
        {
            TagDisplayDataResult tagDisplayData = this.TagIconsProvider.ResolveDisplayData(this.mTag);
            this.Icon = tagDisplayData.IconGeometry;
            this.IconBrush = tagDisplayData.IconBrush;
        }

        #endregion

        #region Private Fields

        private readonly ItemTagsDetailsViewModel mParent;
        private readonly ITag mTag;

        #endregion

        #region Properties

        internal IIconsProvider TagIconsProvider => this.mParent.TagIconsProvider;

        internal IDispatcherService DispatcherService => this.mParent.DispatcherService;

        internal ICurrentStateService CurrentStateService => this.mParent.CurrentStateService;

        public string DisplayName => this.mTag.Name;

        private Geometry mIcon;

        public Geometry Icon
        {
            get { return this.mIcon; }
            set
            {
                this.mIcon = value;
                this.OnPropertyChanged(nameof(Icon));
            }
        }

        private SolidColorBrush mIconBrush;

        public SolidColorBrush IconBrush
        {
            get { return this.mIconBrush; }
            set
            {
                this.mIconBrush = value;
                this.OnPropertyChanged(nameof(IconBrush));
            }
        }

        private DelegateCommand mSelectTagCommand;

        public ICommand SelectTagCommand => this.mSelectTagCommand;

        private void SelectTagAction()
        {
            // Replaces the current tag selection with a one-element array holding only this tag,
            // rather than adding to it.
            this.CurrentStateService.TagsSelection.SetSelectedTags(new[] {this.mTag});
        }

        #endregion

        #region Overrides

        protected override void OnDispose()
        {
            base.OnDispose();

            this.mTag.PropertyChanged -= this.OnTagPropertyChangedEventHandler;
        }

        #endregion

        #region Event Handlers

        private void OnTagPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as literal strings and any other property change is
            // ignored; both updates are deferred until the system is idle.
            if (e.PropertyName == "DisplayData")
            {
                this.DispatcherService.WhenSystemIdle(() => { SyncDisplayDataWithTag(); });
            }
            else if (e.PropertyName == "Name")
            {
                this.DispatcherService.WhenSystemIdle(() => { this.OnPropertyChanged(nameof(DisplayName)); });
            }
        }
        #endregion
    }
}
