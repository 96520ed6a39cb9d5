/*
 * Backs a rating window: the user picks a score, which starts at 8, may add a comment and submits
 * both as a JSON POST request. After the request completes, the view model clears the message,
 * marks the window not to be shown again in the stored rating settings and shows a thank-you text.
 * After a short delay it raises a close request. Errors are logged and shown in a dialog. The
 * caller sets whether the never-show-again option is visible through Initialize after
 * construction.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Services;
using Connecter.Web;
using Connecter.ViewModels.Rating;
using Connecter.Composition;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
using sybelio.Diagnostics;
using System.Threading.Tasks;

namespace Connecter.ViewModels
{
    [ExportViewModel("RatingViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class RatingViewModel : BaseViewModel, IRatingViewModel
    {
        const int DEFAULT_RATING = 8;
        /// <summary>
        /// How long the thank-you text stays visible before the close request is raised: 1.5
        /// seconds.
        /// </summary>
        readonly TimeSpan ThankYouMessageDelay = TimeSpan.FromSeconds(1.5);

        const string RatingURLKey = "<APP_KEY>";
        const string RatingURL = "http://api.sybelio.com/v1/rest/json/app/rating";

        readonly IWebClient mWebClient;
        readonly IMessageDialog mMessageDialog;
        readonly RatingSettings mRatingSettings;

        readonly ViewModelRequest mCloseRequest;
        public IViewModelRequest CloseRequest
        {
            get { return mCloseRequest; }
        }

        int mRating;
        public int Rating
        {
            get { return mRating; }
            set
            {
                if (mRating == value)
                    return;

                mRating = value;
                OnPropertyChanged("Rating");
            }
        }

        string mMessage;
        public string Message
        {
            get { return mMessage; }
            set
            {
                if (string.Equals(mMessage, value))
                    return;

                mMessage = value;
                OnPropertyChanged("Message");
            }
        }

        bool mDontShowRatingWindow;
        public bool DontShowRatingWindow
        {
            get { return mDontShowRatingWindow; }
            set
            {
                if (mDontShowRatingWindow == value)
                    return;

                mDontShowRatingWindow = value;
                OnPropertyChanged("DontShowRatingWindow");

                // Writes through to the stored settings, but only when the value actually changes.
                mRatingSettings.DontShowRatingWindow = value;
            }
        }

        bool mIsNeverShowAgainVisible;
        public bool IsNeverShowAgainVisible
        {
            get { return mIsNeverShowAgainVisible; }
            set
            {
                if (mIsNeverShowAgainVisible == value)
                    return;

                mIsNeverShowAgainVisible = value;
                OnPropertyChanged("IsNeverShowAgainVisible");
            }
        }

        bool mIsThankYouMessageVisible;
        public bool IsThankYouMessageVisible
        {
            get { return mIsThankYouMessageVisible; }
            set
            {
                if (mIsThankYouMessageVisible == value)
                    return;

                mIsThankYouMessageVisible = value;
                OnPropertyChanged("IsThankYouMessageVisible");
            }
        }

        DelegateCommand mSubmitRatingCommand;
        public ICommand SubmitRatingCommand
        {
            get { return mSubmitRatingCommand; }
        }

        void SubmitRatingAction()
        {
            // A null or empty Message leaves the Comments member out of the request object
            // entirely instead of sending an empty string.
            var requestObject = string.IsNullOrEmpty(Message)
                                  ? (object)new { RatingValue = Rating, AppKey = RatingURLKey }
                                  : (object)new { RatingValue = Rating, Comments = Message, AppKey = RatingURLKey };

            // send asynchronously the rating to Connecter
            mWebClient.SendPostRequestJsonAsync(RatingURL, requestObject)
                .CaptureContext()
                .OnError(ex =>
                         {
                             Log.Error(ex, "Error while sending rating");
                             mMessageDialog.ShowError(ex, "Sorry... something went wrong.\nPlease try again later");
                         })
                .WhenDone(() => 
                     {
                         // Clearing Message means a later submit would send no comment.
                         Message = string.Empty;
                         // Written directly as well as through the property, because the
                         // property's setter returns early without touching the settings when the
                         // value is already true.
                         mRatingSettings.DontShowRatingWindow = true;
                         DontShowRatingWindow = true;
                         IsThankYouMessageVisible = true;
                         Task.Delay(ThankYouMessageDelay)
                             .CaptureContext()
                             .WhenDone(() => 
                             {
                                 // request closing window
                                 mCloseRequest.Raise();
                                 IsThankYouMessageVisible = false;
                             });
                     });
        }

        [ImportingConstructor]
        public RatingViewModel(IWebClient webClient,
                               IMessageDialog messageDialog,
                               RatingSettings ratingSettings)
        {
            mWebClient = webClient;
            mMessageDialog = messageDialog;
            mRatingSettings = ratingSettings;

            // load the settings
            mRatingSettings.Initialize();
            // The settings must be loaded before DontShowRatingWindow is read. The backing fields
            // are set directly, so construction raises no notifications and writes nothing back to
            // the settings.
            mDontShowRatingWindow = mRatingSettings.DontShowRatingWindow;

            mSubmitRatingCommand = new DelegateCommand(SubmitRatingAction);
            mRating = DEFAULT_RATING;
            mIsThankYouMessageVisible = false;

            // Created with this view model as its source; it is raised only from the submit
            // completion path.
            mCloseRequest = new ViewModelRequest(this);
        }

        public void Initialize(bool isNeverShowAgainVisible)
        {
            // Called after construction; it goes through the property so an already bound view
            // sees the change.
            IsNeverShowAgainVisible = isNeverShowAgainVisible;
        }
    }
}
