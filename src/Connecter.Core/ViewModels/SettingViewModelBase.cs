namespace Connecter.ViewModels
{
    using Connecter.Extensibility;

    /// <summary>
    /// Base class of all setting view models.
    /// </summary>
    public class SettingViewModelBase : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the ordering priority.
        /// </summary>
        public double OrderingPriority
        {
            get;
            private set;
        }

        #endregion Properties

        #region Construction

        /// <summary>
        /// Title, description and ordering are copied once from the descriptor and do not track
        /// later descriptor changes.
        /// </summary>
        public SettingViewModelBase(SettingDescriptor descriptor)
        {
            this.Title = descriptor.DisplayName;
            this.Description = descriptor.Description;
            this.OrderingPriority = descriptor.OrderingPriority;
        }

        #endregion Construction
    }
}
