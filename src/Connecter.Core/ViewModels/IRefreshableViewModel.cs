/*
 * A view model whose properties can be refreshed on request.
 */
namespace Connecter.ViewModels
{
    public interface IRefreshableViewModel
    {
        void RefreshProperties();
    }
}
