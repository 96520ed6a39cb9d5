/*
 * A sender-and-args delegate for reporting a change of image status.
 */
namespace Connecter
{
    public delegate void ImageStatusChangedEventHandler(object sender, ImageStatusChangedEventArgs e);
}
