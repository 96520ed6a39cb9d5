/*
 * Opens the auto-assign previews window in a given mode.
 */
namespace Connecter.Components.AutoAssignPreviews
{
	public interface IAutoAssignPreviewsPresenterService
    {
        void Show(AutoAssignPreviewsDetailsWindowMode mode);
    }
}
