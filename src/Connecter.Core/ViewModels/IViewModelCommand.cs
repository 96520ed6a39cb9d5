/*
 * A refreshable, disposable command entry that wraps a WPF ICommand.
 */
using System.Windows.Input;

namespace Connecter.ViewModels
{
    public interface IViewModelCommand : ICommandViewModel, IRefreshableViewModel, System.IDisposable
    {
        ICommand Command { get; }
    }
}
