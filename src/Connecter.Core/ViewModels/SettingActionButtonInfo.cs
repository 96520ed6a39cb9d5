namespace Connecter.ViewModels
{
    using System;

    /// <summary>
    /// Information object of an action which can be triggered from the <see cref="SettingViewModelBase"/>. 
    /// </summary>
    public class SettingActionButtonInfo
    {
        /// <summary>
        /// Gets the button text which is triggering the <see cref="Action"/>.
        /// </summary>
        public string ActionButtonText
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="Action"/> connected to this info object.
        /// </summary>
        public Action Action
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor of the action button info.
        /// </summary>
        /// <param name="actionButtonText">The text which is shown on the <see cref="SettingViewModelBase"/>.</param>
        /// <param name="action">The connected <see cref="Action"/>.</param>
        public SettingActionButtonInfo(string actionButtonText, Action action)
        {
            // Both values are fixed at construction; replace the whole info object through
            // ActionButtonInfo to change them.
            this.ActionButtonText = actionButtonText;
            this.Action = action;
        }
    }
}
