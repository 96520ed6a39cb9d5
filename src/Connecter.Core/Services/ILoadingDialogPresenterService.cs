/*
 * Creates loading dialogs with an initial message; the border is off by default.
 */
namespace Connecter.Services
{
    public interface ILoadingDialogPresenterService : IDispatcherObject<ILoadingDialogPresenterService>
    {
        ILoadingDialog CreateLoadingDialog(string loadingMessage, bool showBorder = false);
    }
}
