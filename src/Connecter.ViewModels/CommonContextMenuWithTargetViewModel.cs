using Connecter.ViewModels;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Specialization of <see cref="CommonContextMenuViewModel"/> which also holds
    /// an specific target associated with the context menu. Useful, for some times,
    /// when commands need to use a target other than their parent.
    /// </summary>
    internal class CommonContextMenuWithTargetViewModel : CommonContextMenuViewModel
    {
        /// <summary>
        /// Specific object target which will be associated with context menu commands (usually the object they're evaluating)
        /// </summary>
        public object Target
        {
            // Holds the object the menu's commands act on, which may differ from the commands'
            // parent.
            get { return mTarget; }
            set
            {
                // Raises changing before the value is replaced and changed afterwards, so
                // listeners can inspect both the old and the new target. No equality check is
                // made, so assigning the same value still raises both notifications.
                OnPropertyChanging("Target");
                mTarget = value;
                OnPropertyChanged("Target");
            }
        }

        object mTarget;

        /// <summary>
        /// Default ctor
        /// </summary>
        public CommonContextMenuWithTargetViewModel()
        {
        }

        /// <summary>
        /// Constructor that takes params object array as ctor param
        /// </summary>
        /// <param name="commands"></param>
        public CommonContextMenuWithTargetViewModel(params object[] commands) : base(commands)
        {
        }

        /// <summary>
        /// Constructor that takes params object array as ctor param
        /// </summary>
        /// <param name="commands"></param>
        public CommonContextMenuWithTargetViewModel(bool canShowContextMenu, params object[] commands)
            : base(canShowContextMenu, commands)
        {
        }
    }
}
