/*
 * Outcome of the teamwork user setup dialog. Successful carries the entered user name, and the
 * shared Canceled instance marks cancellation.
 */
namespace Connecter.Services
{
    public class TeamworkUserDialogResult
    {
        public readonly bool IsCanceled;
        public readonly string UserName;

        public static TeamworkUserDialogResult Successful(string userName)
        {
            return new TeamworkUserDialogResult(userName, false);
        }

        /// <summary>
        /// Private, so only Successful and Canceled create results.
        /// </summary>
        private TeamworkUserDialogResult(string userName, bool isCanceled)
        {
            UserName = userName;
            IsCanceled = isCanceled;
        }

        /// <summary>
        /// UserName is an empty string here, not null.
        /// </summary>
        public static TeamworkUserDialogResult Canceled = new TeamworkUserDialogResult(string.Empty, true);
    }
}
