/*
 * Presents a common command as a clickable item whose title, visibility and enabled state follow
 * the command's status for a context. SetContext stores the context and maps the status onto
 * Title, IsVisible and IsEnabled. The Command property wraps ExecuteAction, which runs the command
 * with whatever context was last stored.
 */
namespace Connecter.ViewModels
{
    using Connecter.Model;

    using sybelio.Presentation.WPF.Commands;

    public class CommonCommandViewModel<TCommandContext> : CommonCommandViewModelBase, ICommonCommandViewModel<TCommandContext>
        where TCommandContext : class
    {
        #region Private Fields

        private readonly ICommonCommand<TCommandContext> mCommand;
        /// <summary>
        /// Null until SetContext runs; ExecuteAction passes it on unchanged.
        /// </summary>
        private TCommandContext mContext;

        #endregion Private Fields

        #region ICommonCommandViewModel<TCommandContext> Members

        /// <inheritdoc/>
        public double OrderingPriority
        {
            get
            {
                return this.mCommand.OrderingPriority;
            }
        }

        #endregion ICommonCommandViewModel<TCommandContext> Members

        #region Properties

        /// <summary>
        /// Gets the command for executing the <see cref="CommonCommand"/>.
        /// </summary>
        public DelegateCommand Command { get; private set; }

        #endregion Properties

        #region Private Methods

        private void ExecuteAction()
        {
            this.mCommand.Execute(this.mContext);
        }

        #endregion Private Methods

        #region ICommonCommandViewModel<TCommandContext> Members

        public CommonCommandViewModel(ICommonCommand<TCommandContext> command)
        {
            this.mCommand = command;
            // Only an execute action is supplied here; availability is reported separately through
            // IsEnabled.
            this.Command = new DelegateCommand(this.ExecuteAction);
        }

        public void SetContext(TCommandContext context)
        {
            this.mContext = context;

            if (this.mContext != null)
            {
                CommonCommandCommandStatus status = this.mCommand.GetStatus(context);
                this.Title = status.Title;

                // Disabled keeps the item visible but not enabled, while Enabled makes it visible
                // and enabled.
                if (status.Availability == CommonCommandAvailability.Disabled)
                {
                    this.IsEnabled = false;
                    this.IsVisible = true;
                }
                else if (status.Availability == CommonCommandAvailability.Enabled)
                {
                    this.IsVisible = true;
                    this.IsEnabled = true;
                }
                else
                {
                    // Any other availability both hides the item and disables it.
                    this.IsEnabled = false;
                    this.IsVisible = false;
                }
            }
            else
            {
                // Unlike the checkbox variant, a null context leaves the item visible, with an
                // empty title and disabled.
                this.Title = string.Empty;
                this.IsVisible = true;
                this.IsEnabled = false;
            }
        }

        #endregion ICommonCommandViewModel<TCommandContext> Members
    }
}
