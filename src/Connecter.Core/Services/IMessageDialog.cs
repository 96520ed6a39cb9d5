/*
 * A message dialog shown with options, returning a result.
 */
namespace Connecter.Services
{
    public interface IMessageDialog : IDispatcherObject<IMessageDialog>
    {
        MessageDialogResult ShowDialog(MessageDialogOptions dialogOptions);
    }
}
