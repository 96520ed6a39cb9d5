/*
 * Chooses a setting view model based on the type of the descriptor's property.
 */
using System.Windows;
using sybelio.Diagnostics;
using Connecter.Extensibility;

namespace Connecter.ViewModels
{
    public static class SettingsViewModelsFactory
    {
        public static SettingViewModelBase Create(SettingDescriptor descriptor)
        {
            if (descriptor.PropertyInfo.PropertyType == typeof(bool))
                return new BooleanSettingViewModel(descriptor);

            if (descriptor.PropertyInfo.PropertyType == typeof(int))
                return new IntegerSettingViewModel(descriptor);

            // Any other property type is logged as an error and yields null, which callers such as
            // the general settings view model filter out.
            Log.Error("Unsupported setting type " + descriptor.PropertyInfo.PropertyType.FullName);
            return null;
        }
    }
}
