/*
 * Declares the event handler signature that passes TextSelectedEventArgs to subscribers.
 */
namespace Connecter.Controls
{
  delegate void TextSelectedEventHandler(object sender, TextSelectedEventArgs e);
}
