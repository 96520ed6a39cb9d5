/*
 * Dialog presenter that shows version variants for the given options.
 */
namespace Connecter.UI.Items
{
	public interface IVersionVariantsPresenterService : IDispatcherObject<IVersionVariantsPresenterService>, IDialogPresenterService
	{
		void Show(ShowVersionVariantsOptions options);
	}
}
