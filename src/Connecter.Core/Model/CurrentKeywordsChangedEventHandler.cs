/*
 * Delegate signature for handlers that receive CurrentKeywordsChangedEventArgs.
 */
namespace Connecter.Model
{
	public delegate void CurrentKeywordsChangedEventHandler(object sender, CurrentKeywordsChangedEventArgs e);
}
