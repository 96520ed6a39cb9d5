/*
 * Presenter contract whose only call is Show for the web studios window.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IGetPreviewStudiosFromWebWindowPresenterService : IDispatcherObject<IGetPreviewStudiosFromWebWindowPresenterService>
	{
		void Show();
	}
}
