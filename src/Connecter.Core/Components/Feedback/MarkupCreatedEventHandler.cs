/*
 * Delegate signature for events that carry MarkupCreatedEventArgs.
 */
namespace Connecter.Components.Feedback
{
	public delegate void MarkupCreatedEventHandler(object sender, MarkupCreatedEventArgs args);
}
