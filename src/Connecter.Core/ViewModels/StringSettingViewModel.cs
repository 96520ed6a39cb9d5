namespace Connecter.ViewModels
{
    using Connecter.Extensibility;

    /// <summary>
    /// View model for all settings with the type <see cref="string"/>.
    /// </summary>
    public class StringSettingViewModel : SettingViewModelBase<string>
    {
        /// <summary>
        /// Setting editor for properties of type string.
        /// </summary>
        public StringSettingViewModel(SettingDescriptor descriptor)
            : base(descriptor)
        {
        }
    }
}
