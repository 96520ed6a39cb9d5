/*
 * Two settable filter toggles for item lists, with changes announced through PropertyChanged.
 */
using System.ComponentModel;

namespace Connecter.Model.Items
{
  public interface IAdditionalItemsFiltersSettings : INotifyPropertyChanged
  {
    bool ShowMissingItems { get; set; }

    bool ShowHiddenItems { get; set; }
  }
}
