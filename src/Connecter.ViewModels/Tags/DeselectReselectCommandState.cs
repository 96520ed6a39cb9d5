/*
 * The two states of a deselect or reselect command.
 */
namespace Connecter.ViewModels.Tags
{
  internal enum DeselectReselectCommandState
  {
    Deselect,
    Reselect,
  }
}
