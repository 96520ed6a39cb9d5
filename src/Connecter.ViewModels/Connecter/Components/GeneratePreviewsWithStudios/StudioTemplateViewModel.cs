/*
 * Wraps a studio template for the preview-generation UI and keeps an editable local copy of its
 * name, which DiscardChanges reverts to the template's name. When the template reports a Name
 * change, the new name is copied in on application idle through the dispatcher service. Selection
 * and removal are not acted on here: IsSelected and RemoveCommand raise IsSelectedChanged and
 * RemoveRequested for the owner to handle. Dispose detaches from the template's PropertyChanged
 * event.
 */
using System;
using System.ComponentModel;
using Connecter.ViewModels;
using Connecter.DragDrop;
using Connecter.IO;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class StudioTemplateViewModel : BaseViewModel, IContainName, IContainCreatedAt
    {
        /// <summary>
        /// Local name, taken from the template at construction and edited on its own until
        /// DiscardChanges or a template change overwrites it.
        /// </summary>
        string mName;
        bool mIsSelected;

        internal IDispatcherService Dispatcher { get; private set; }
        internal IRenderWithStudioTemplate Template { get; private set; }

        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                if (string.Equals(mName, value))
                {
                    return;
                }

                mName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Read straight from the template on each get, with no change notification of its own.
        /// </summary>
        public DateTime CreatedAt => Template.CreatedAt;

        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                if (mIsSelected == value)
                {
                    return;
                }

                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                // Raised after PropertyChanged, so IsSelectedChanged handlers already see the new
                // value.
                OnIsSelectedChanged();
            }
        }

        void OnIsSelectedChanged()
        {
            RaiseIsSelectedChanged();
        }

        public DelegateCommand RemoveCommand { get; private set; }

        public event EventHandler IsSelectedChanged;
        public event EventHandler RemoveRequested;

        public StudioTemplateViewModel(IDispatcherService dispatcher, IRenderWithStudioTemplate template)
        {
            this.Template = template;
            this.Dispatcher = dispatcher;
            this.mName = Template.Name;

            this.RemoveCommand = new DelegateCommand(RemoveCommandAction);

            Template.PropertyChanged += OnTemplatePropertyChangedEventHandler;
        }

        void RemoveCommandAction()
        {
            RaiseRemoveRequested();
        }

        internal void DiscardChanges()
        {
            Name = Template.Name;
        }

        void RaiseRemoveRequested()
        {
            EventHelper.Raise(RemoveRequested, this);
        }

        void RaiseIsSelectedChanged()
        {
            EventHelper.Raise(IsSelectedChanged, this);
        }

        void OnTemplatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // The check is against the string "Name", and the copy is deferred to application
            // idle; when it runs, it discards any local edit of the name.
            if (e.PropertyName == nameof(Name))
            {
                Dispatcher.OnApplicationIdle(() =>
                {
                    Name = Template.Name;
                });
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Without this, the template keeps a reference to this view model through the handler.
            Template.PropertyChanged -= OnTemplatePropertyChangedEventHandler;
        }

    }
}
