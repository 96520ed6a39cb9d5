namespace Connecter.ViewModels
{
    using Connecter.Extensibility;

    /// <summary>
    /// View model for all settings with the type <see cref="bool"/>.
    /// </summary>
    public class BooleanSettingViewModel : SettingViewModelBase<bool>
    {
        /// <summary>
        /// Setting editor for properties of type bool.
        /// </summary>
        public BooleanSettingViewModel(SettingDescriptor descriptor)
            : base(descriptor)
        {
        }
    }
}
