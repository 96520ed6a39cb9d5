/*
 * Picks a context-menu item container style by the item's view-model type. The checks run in a
 * fixed order and the first match wins, and items that match none get no style from this selector.
 */
using System.Windows;
using System.Windows.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    internal class GeneralContextMenuStyleSelector : StyleSelector
    {
        public Style SeparatorStyle { get; set; }

        public Style ViewModelCommandStyle { get; set; }

        public Style CommonCommandViewModelStyle { get; set; }

        public Style CommandsGroupStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // This test comes first, so an item that is also an ICommonCommandViewModel or a group
            // still gets ViewModelCommandStyle.
            if (item is IViewModelCommand)
                return ViewModelCommandStyle;

            if (item is SeparatorViewModel)
                return SeparatorStyle;

            if (item is ICommonCommandViewModel)
                return CommonCommandViewModelStyle;

            if (item is ViewModelCommandGroup)
                return CommandsGroupStyle;

            return null;
        }
    }
}
