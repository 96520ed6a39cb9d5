/*
 * Drives one popup notification window. The constructor loads the default bell icon and creates
 * the close command and the close request. Initialize then copies the message, short description,
 * icon and action buttons from an IPopupNotification and starts the auto-close delay. The close
 * command, Close and that delay all raise the same request, which is exposed as
 * CloseWindowRequest. Initialize is meant to run once per instance, after construction.
 */
using Connecter.Composition;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Each popup gets its own instance. Its window closes when the close command runs, when Close
    /// is called, or when the timer ends.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("PopupNotificationsMainViewModel")]
    internal class PopupNotificationViewModel : BaseViewModel, IPopupNotificationViewModel
    {
        /// <summary>
        /// Used only when the notification's Duration is TimeSpan.Zero. Any other value, however
        /// short, is used as given.
        /// </summary>
        private static readonly TimeSpan DefaultNotificationDuration = TimeSpan.FromSeconds(3.0);
        private const string DefaultIconID = "NotificationBellIconGeometry";
        private readonly ViewModelRequest mCloseWindowRequest;

        private Geometry mIconGeometry;
        private String mNotificationMessage;
        private String mShortDescription;
        private DelegateCommand mCloseCommand;

        #region IPopupNotificationViewModel interface

        public IViewModelRequest CloseWindowRequest => mCloseWindowRequest;

        public Geometry IconGeometry => mIconGeometry;
        /// <summary>
        /// Does nothing when the default ID is requested, because the constructor has already
        /// loaded the default icon. An unknown ID falls back to the default.
        /// </summary>
        private void SetIconGeometry(String iconID)
        {
            var defaultIconID = DefaultIconID;
            if (string.Equals(defaultIconID, iconID)) return;

            // TryFindResource returns null for an unknown key. The as cast also gives null for a
            // resource that is not a Geometry. Both cases take the fallback below, and if the
            // default key is missing too, IconGeometry stays null.
            mIconGeometry = Application.Current.TryFindResource(iconID) as Geometry;
            if (mIconGeometry == null)
            {
                defaultIconID = DefaultIconID;
                mIconGeometry = Application.Current.TryFindResource(defaultIconID) as Geometry;
            }
            OnPropertyChanged("IconGeometry");
        }

        public String NotificationMessage
        {
            get { return mNotificationMessage; }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so setting the
                // same text again raises no PropertyChanged.
                if (string.Equals(mNotificationMessage, value)) return;

                mNotificationMessage = value;
                OnPropertyChanged("NotificationMessage");
            }
        }

        public String ShortDescription
        {
            get { return mShortDescription; }
            set
            {
                if (string.Equals(mShortDescription, value)) return;

                mShortDescription = value;
                OnPropertyChanged("ShortDescription");
            }
        }

        public ObservableCollection<PopupNotificationActionViewModel> Actions { get; private set; }

        public ICommand CloseCommand => mCloseCommand;

        private void CloseCommandAction()
        {
            mCloseWindowRequest.Raise();
        }

        #endregion IPopupNotificationViewModel interface

        public PopupNotificationViewModel()
        {
            mCloseCommand = new DelegateCommand(CloseCommandAction);
            // Loaded here so IconGeometry is usable before Initialize runs, and because
            // SetIconGeometry skips the lookup for the default ID.
            mIconGeometry = Application.Current.TryFindResource(DefaultIconID) as Geometry;
            mCloseWindowRequest = new ViewModelRequest(this);
            Actions = new ObservableCollection<PopupNotificationActionViewModel>();
        }

        public void Initialize(IPopupNotification notification)
        {
            // A null notification throws here, before any state changes.
            NotificationMessage = notification.Message;
            ShortDescription = notification.ShortDescription;

            if (String.IsNullOrEmpty(notification.IconID) == false)
            {
                SetIconGeometry(notification.IconID);
            }
            else
            {
                // A null or empty IconID comes here, which keeps the constructor's icon and raises
                // no PropertyChanged.
                SetIconGeometry(DefaultIconID);
            }

            // A zero duration means "unspecified" and falls back to 3 seconds.
            var duration = notification.Duration;
            if (duration == TimeSpan.Zero)
            {
                duration = DefaultNotificationDuration;
            }

            if (notification.ActionButtons.Any())
            {
                // Buttons are appended to Actions, which is never cleared. A second call to
                // Initialize would list them twice and start a second timer.
                foreach (var actionButton in notification.ActionButtons)
                {
                    Actions.Add(new PopupNotificationActionViewModel(this, actionButton));
                }
            }

            // The close timer cannot be cancelled. The window close request is raised after the
            // duration even if the popup was already closed by hand.
            Task.Delay(duration)
                .CaptureContext()
                .WhenDone(() =>
            {
                mCloseWindowRequest.Raise();
            });
        }

        /// <summary>
        /// Raises the same request as the close command, once for each call.
        /// </summary>
        internal void Close()
        {
            mCloseWindowRequest.Raise();
        }
    }
}
