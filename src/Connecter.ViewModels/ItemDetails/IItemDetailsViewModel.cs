/*
 * Contract for a details panel that tracks visibility, activation and selection snapshots.
 */
using Connecter.Model;

namespace Connecter.ViewModels.ItemDetails
{
  internal interface IItemDetailsViewModel
  {
    bool IsVisible { get; }
    void PanelActivated();
    void PanelDeactivated();
    void SelectionChanged(ItemsSelectionSnapshot selectionSnapshot);
  }
}
