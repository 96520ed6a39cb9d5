/*
 * Three dialog contracts: no result, a typed result, or a typed result from typed options.
 */
namespace Connecter.Services
{
    public interface IDialog : IDispatcherObject
    {
        void ShowDialog();
    }

    public interface IDialog<out TDialogResult> : IDispatcherObject
    {
        TDialogResult ShowDialog();
    }

    public interface IDialog<out TDialogResult, in TOptions> : IDispatcherObject
    {
        TDialogResult ShowDialog(TOptions options);
    }
}
