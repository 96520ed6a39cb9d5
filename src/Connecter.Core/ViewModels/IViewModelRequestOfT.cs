/*
 * A typed request whose Raised event carries a single value of T.
 */
using sybelio;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IViewModelRequest<T>
    {
        event SingleValueArgsEventHandler<T> Raised;
    }
}
