/*
 * Decides at startup, on a thread-pool task, whether to prompt the user for a rating. It
 * initializes the rating settings; if the user has not opted out and more than 30 days have passed
 * since the recorded first run, it waits five seconds and sends a ShowRatingMessage. On a first
 * run it only records the current time, so no prompt appears that session. The send is not
 * awaited, so the returned task completes once the message is dispatched, not once it has been
 * handled.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Messaging;

namespace Connecter.ViewModels.Rating
{
    [Export(typeof(IStartupAction))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RatingStartupAction : IStartupAction
    {
        public double OrderingPriority
        {
            get
            {
                return 150;
            }
        }

        [ImportingConstructor]
        public RatingStartupAction(RatingSettings ratingSettings, IMessageMediator messageMediator)
        {
            mRatingSettings = ratingSettings;
            mMessageMediator = messageMediator;
        }

        public Task ExecuteAsync()
        {
            return Task.Run(
                async () =>
                {
                    mRatingSettings.Initialize();
                    // DontShowRatingWindow is checked first, so an opted-out user never has a
                    // start date recorded.
                    if (!mRatingSettings.DontShowRatingWindow && HasDelayPeriodElapsed())
                    {
                        await Task.Delay(InitialRatingWindowDelay).ConfigureAwait(false);
                        mMessageMediator.SendMessageAsync(new ShowRatingMessage(true));
                    }
                });
        }

        private bool HasDelayPeriodElapsed()
        {
            var date = mRatingSettings.RatingInitializationDate;
            if (date == null)
            {
                mRatingSettings.RatingInitializationDate = DateTime.Now;
                // Returning false on the first run starts the 30-day count instead of prompting
                // immediately.
                return false;
            }
            // For example, a date 31 days ago gives TotalDays ≈ 31 > 30, so the prompt is shown;
            // exactly 30 days does not pass the strict comparison.
            return (DateTime.UtcNow - date.Value).TotalDays > InitialRatingDlayInDays;
        }

        private readonly double InitialRatingDlayInDays = 30;
        private readonly TimeSpan InitialRatingWindowDelay = TimeSpan.FromSeconds(5);

        private readonly RatingSettings mRatingSettings;
        private readonly IMessageMediator mMessageMediator;
    }
}
