/*
 * A repository tree node that can raise a focus request, handle key presses, report whether a drag
 * may start, and list the nodes a context command should target.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Connecter.UI;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IRepositoriesTreeNodeViewModel : IRepositoryTreeNodeView
    {
        bool CanStartDrag { get; }
        IViewModelRequest FocusRequest { get; }
        bool OnKeyDown(KeyEventArgs e);
        IReadOnlyList<IRepositoriesTreeNodeViewModel> GetContextCommandCommandTargets();
    }
}
