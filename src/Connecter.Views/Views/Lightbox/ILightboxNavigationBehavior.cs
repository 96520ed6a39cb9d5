/*
 * Handles a key event for lightbox navigation and returns a bool result.
 */
using System.Windows.Input;

namespace Connecter.Views.Lightbox
{
  internal interface ILightboxNavigationBehavior
  {
    bool Navigate(KeyEventArgs e);
  }
}
