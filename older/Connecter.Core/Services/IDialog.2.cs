/*
 * Dialog whose ShowDialog returns a typed result; also an IDispatcherObject.
 */
namespace Connecter.Services
{
    public interface IDialog<TDialogResult> : IDispatcherObject
    {
        TDialogResult ShowDialog();
    }
}
