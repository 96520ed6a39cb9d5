/*
 * Contract for showing the web catalogs progress dialog.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public interface IWebCatalogsProgressDialogPresenterService
    {
        void Show();
    }
}
