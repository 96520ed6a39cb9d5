namespace Connecter.ViewModels
{
    using Connecter.Extensibility;

    /// <summary>
    /// View model for all settings with the type <see cref="int"/>.
    /// </summary>
    public class IntegerSettingViewModel : SettingViewModelBase<int>
    {
        /// <summary>
        /// Setting editor for properties of type int.
        /// </summary>
        public IntegerSettingViewModel(SettingDescriptor descriptor)
            : base(descriptor)
        {
        }
    }
}
