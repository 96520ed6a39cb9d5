/*
 * A view model that raises a close request, either plain or carrying a value of type T; the
 * generic request property is marked never null.
 */
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface ICloseRequestViewModel
    {
        IViewModelRequest CloseRequest { get; }
    }
    
    public interface ICloseRequestViewModel<T>
    {
        [NotNull]
        IViewModelRequest<T> CloseRequest { get; }
    }
}
