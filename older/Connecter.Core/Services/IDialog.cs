/*
 * Dialog whose ShowDialog returns nothing, unlike the generic variant.
 */
namespace Connecter.Services
{
	public interface IDialog : IDispatcherObject
    {
        void ShowDialog();
    }
}
