/*
 * Defines the views the automatic preview assignment window can open in, and a service that shows
 * that window in a given view.
 */
namespace Connecter.Services
{
    public enum AutoAssignPreviewsDetailsWindowMode
    {
        Main = 0,
        ImageFiles = 1,
        ModelFiles = 2,
        Folders = 3,
        Previews = 4,
        Processing = 5
    }

    public interface IAutoAssignPreviewsPresenterService
    {
        void Show(AutoAssignPreviewsDetailsWindowMode mode);
    }
}
