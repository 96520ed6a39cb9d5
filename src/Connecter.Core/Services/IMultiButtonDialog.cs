/*
 * Shows a multi-button dialog with options, returning how it closed.
 */
namespace Connecter.Services
{
    public interface IMultiButtonDialog : IDispatcherObject<IMultiButtonDialog>
    {
        MultiButtonDialogResult ShowDialog(MultiButtonDialogOptions options);
    }
}
