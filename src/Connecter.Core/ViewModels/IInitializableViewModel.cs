/*
 * View models that are initialized by a call, either with no argument or with one argument marked
 * never null.
 */
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IInitializableViewModel
    {
        void Initialize();
    }
    
    public interface IInitializableViewModel<TParam>
    {
        void Initialize([NotNull] TParam parameter);
    }
}
