/*
 * View model for one notification: it holds message and type text, a relative age text and a
 * delete command. The age text is set at construction and recomputed only when RefreshProperties
 * is called. Deleting just raises Deleted, leaving removal to whoever subscribed.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Connecter.Messaging;
using Connecter.Model.WebProducts.DC;

using sybelio;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    internal class WebNotificationViewModel : BaseViewModel
    {
        #region Fields

        DateTime mTimeCreated;

        string mMessageLine;
        string mTypeLine;
        string mWhen;

        #endregion // Fields

        #region Properties

        public string MessageLine
        {
            get { return mMessageLine; }
            private set
            {
                if (string.Equals(mMessageLine, value))
                    return;
                mMessageLine = value;
                OnPropertyChanged("MessageLine");
            }
        }
        public string TypeLine
        {
            get { return mTypeLine; }
            private set
            {
                if (string.Equals(mTypeLine, value))
                    return;
                mTypeLine = value;
                OnPropertyChanged("TypeLine");
            }
        }
        public string When
        {
            get { return mWhen; }
            private set
            {
                if (string.Equals(mWhen, value))
                    return;
                mWhen = value;
                OnPropertyChanged("When");
            }
        }

        #endregion // Properties

        #region Commands

        #region DeleteNotificationCommand

        DelegateCommand mDeleteNotificationCommand;

        public ICommand DeleteNotificationCommand
        {
            get { return mDeleteNotificationCommand; }
        }

        private void DeleteNotificationAction()
        {
            OnDeleted();
        }

        private bool CanDeleteNotification()
        {
            return true;
        }

        #endregion // DeleteNotificationCommand

        #endregion // Commands

        #region Events

        public event EventHandler Deleted;

        #endregion // Events

        #region Constructor

        public WebNotificationViewModel(string message, string type)
        {
            mMessageLine = message;
            mTypeLine = type;

            // The creation time is UTC and is compared against UtcNow in CalcWhenString.
            mTimeCreated = DateTime.UtcNow;
            mWhen = CalcWhenString();

            mDeleteNotificationCommand = new DelegateCommand(this.DeleteNotificationAction, this.CanDeleteNotification);
        }

        #endregion // Constructor

        internal void RefreshProperties()
        {
            When = CalcWhenString();
        }

        private void OnDeleted()
        {
            // Copying the handler to a local first keeps a concurrent unsubscribe from nulling it
            // between check and call.
            var h = Deleted;
            if (h != null)
                h(this, EventArgs.Empty);
        }

        /// <summary>
        /// Turns elapsed time into text by bands: under 60 s seconds, under 120 s "a minute ago",
        /// under 3300 s minutes, under 5400 s "an hour ago", under 86400 s hours, else an empty
        /// string. For example, 150 s gives "2 minutes ago" and 7200 s gives "2 hours ago".
        /// </summary>
        private string CalcWhenString()
        {
            var now = DateTime.UtcNow;
            var difference = new TimeSpan(now.Ticks - mTimeCreated.Ticks);
            var totalSeconds = Math.Abs(difference.TotalSeconds);
            if (totalSeconds < 60)
            {
                // Seconds is the component within the minute, so 0 or 1 falls through to "one
                // second ago".
                if (difference.Seconds > 1)
                    return difference.Seconds + " seconds ago";
                return "one second ago";
            }
            if (totalSeconds < 120)
                return "a minute ago";
            if (totalSeconds < 3300)
                return difference.Minutes + " minutes ago";
            if (totalSeconds < 5400)
                return "an hour ago";
            if (totalSeconds < 86400)
                return difference.Hours + " hours ago";

            return "";
        }
    }
}
