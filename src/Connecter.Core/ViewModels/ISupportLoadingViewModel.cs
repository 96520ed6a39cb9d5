/*
 * Exposes whether the view model is loading.
 */
namespace Connecter.ViewModels
{
    public interface ISupportLoadingViewModel
    {
        bool IsLoading { get; }
    }
}
