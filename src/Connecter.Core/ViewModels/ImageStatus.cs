/*
 * Lists the states an image can be in while it loads, and defines an event, with its handler
 * delegate and arguments, that reports a change from one state to another.
 */
using sybelio;

namespace Connecter.ViewModels
{
    public enum ImageStatus
    {
        Unknown,
        Failed,
        Loading,
        Loaded,
        NotLoaded,
        NotAvailable,
        Missing
    }

    public delegate void ImageStatusChangedEventHandler(
        object sender,
        ImageStatusChangedEventArgs e);

    public class ImageStatusChangedEventArgs : OldNewValueEventArgs<ImageStatus>
    {
        #region construction
        /// <summary>
        /// Hands the old status and then the new one to the base arguments.
        /// </summary>
        public ImageStatusChangedEventArgs(
            ImageStatus oldStatus,
            ImageStatus newStatus)
            : base(oldStatus, newStatus)
        { }
        #endregion construction
    }
}
