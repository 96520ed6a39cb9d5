// Written for the build: WebCatalogsBackgroundProgress implements this interface and no part holds
// it; every caller reaches the reporter through the class, so it names no members.
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	/// <summary>
	/// The background process reporter of the web catalogs synchronization.
	/// </summary>
	interface IWebCatalogsProgressReporter
	{
	}
}
