/*
 * Shows a common command as a checkbox whose checked state mirrors the command's status for the
 * current context, and whose toggling runs the command. SetContext queries the status and sets
 * Title, IsVisible and IsChecked inside the guard's ActivateFor. When IsChecked changes, the base
 * setter calls OnIsCheckedChanged, which runs Execute inside Guard of the same guard instance.
 * SetContext should be called before any toggle, or Execute receives no context.
 */
namespace Connecter.ViewModels
{
    using Connecter.Model;

    using sybelio.Diagnostics;

    public class CommonCommandCheckBoxViewModel<TCommandContext> : CommonCommandCheckBoxViewModelBase, ICommonCommandViewModel<TCommandContext>
        where TCommandContext : class
    {
        #region Private Fields

        private readonly ICommonCommand<TCommandContext> mCommand;
        /// <summary>
        /// Shared by SetContext and OnIsCheckedChanged and created once per view model, so both
        /// paths go through the same guard.
        /// </summary>
        private readonly EventCascadeGuard mOnIsCheckedChangedGuard;
        /// <summary>
        /// Last context passed to SetContext and handed to Execute; it is null until SetContext
        /// runs.
        /// </summary>
        private TCommandContext mContext;

        #endregion Private Fields

        #region IOrderable Members

        /// <inheritdoc/>
        public double OrderingPriority
        {
            get
            {
                return this.mCommand.OrderingPriority;
            }
        }

        #endregion IOrderable Members

        #region ICommonCommandViewModel<TCommandContext> Members

        public CommonCommandCheckBoxViewModel(ICommonCommand<TCommandContext> command)
        {
            this.mCommand = command;
            // Sets the base field directly, so no change notification is raised during
            // construction.
            this.mIsEnabled = true;
            this.mOnIsCheckedChangedGuard = new EventCascadeGuard();
        }

        public void SetContext(TCommandContext context)
        {
            this.mContext = context;
            this.mOnIsCheckedChangedGuard.ActivateFor(() =>
            {
                if (this.mContext != null)
                {
                    CommonCommandCommandStatus status = this.mCommand.GetStatus(context);
                    this.Title = status.Title;

                    // Availability becomes the checked state: Disabled means unchecked and Enabled
                    // means checked, with the box visible in both cases.
                    if (status.Availability == CommonCommandAvailability.Disabled)
                    {
                        this.IsVisible = true;
                        this.IsChecked = false;
                    }
                    else if (status.Availability == CommonCommandAvailability.Enabled)
                    {
                        this.IsVisible = true;
                        this.IsChecked = true;
                    }
                    else
                    {
                        // Any other availability hides the box and leaves IsChecked at its
                        // previous value.
                        this.IsVisible = false;
                    }
                }
                else
                {
                    // With no context the box is hidden and its title is empty, while IsChecked
                    // keeps its last value.
                    this.Title = string.Empty;
                    this.IsVisible = false;
                }
            });
        }

        #endregion ICommonCommandViewModel<TCommandContext> Members

        #region CommonCommandCheckBoxViewModelBase Overrides

        /// <inheritdoc/>
        protected override void OnIsCheckedChanged()
        {
            this.mOnIsCheckedChangedGuard.Guard(() =>
            {
                // The base setter calls this only after IsChecked has actually changed, so
                // assigning the same value never executes the command.
                this.mCommand.Execute(this.mContext);
            });
        }

        #endregion CommonCommandCheckBoxViewModelBase Overrides
    }
}
