/*
 * Holds the outcome of a scene load, built only through the three factory methods. A success
 * carries a session, a failure carries an error message, and a cancellation carries a flag.
 */
namespace Connecter.ViewModels.PreviewsPanel.InteractiveTab
{
    using Connecter.Model.BusinessObjects;

    internal class InteractiveViewportLoadSceneResult
    {
        public static InteractiveViewportLoadSceneResult Successful(InteractivePreviewSession session)
        {
            return new InteractiveViewportLoadSceneResult(session);
        }
        public static InteractiveViewportLoadSceneResult Failed(string errorMessage)
        {
            return new InteractiveViewportLoadSceneResult(null) {ErrorMessage = errorMessage};
        }
        public static InteractiveViewportLoadSceneResult Cancelled()
        {
            return new InteractiveViewportLoadSceneResult(null) {IsCancelled = true};
        }
        public InteractivePreviewSession Session { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool IsSuccessful
        {
            // Success is derived rather than stored. Any result that is neither failed nor
            // cancelled counts, so Failed with a null or empty message reads as successful with a
            // null Session.
            get { return !HasFailed && !IsCancelled; }
        }
        public bool IsCancelled
        {
            get; private set;
        }
        public bool HasFailed
        {
            get { return StringUtil.IsNotNullOrEmpty(ErrorMessage); }
        }
        private InteractiveViewportLoadSceneResult(InteractivePreviewSession session)
        {
            Session = session;
        }
    }
}
