/*
 * Exposes a context menu view model that is never null. Also defines a closable context menu that
 * is told when it opens and closes on a target.
 */
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IContextMenuSupportingViewModel
    {
        [NotNull]
        ICommonContextMenuViewModel ContextMenuViewModel { get; }
    }
    
    public interface IContextMenuViewModel<in TTarget> : ICloseRequestViewModel
    {
        void ContextMenuOpened(TTarget target);
        void ContextMenuClosed(TTarget target);
    }
}
