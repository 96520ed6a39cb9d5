/*
 * Shows a command as a button: Command calls the command's Execute with the current context, and
 * SetContext reads the command's status to set the title, visibility and enabled state.
 */
using Connecter.Model;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{

	internal class CommonCommandViewModel<TCommandContext> : CommonCommandViewModelBase, ICommonCommandViewModel<TCommandContext> where TCommandContext : class
	{

		#region Constructor

		public CommonCommandViewModel(ICommand<TCommandContext> command)
			: base(command.CommandType)
		{
			mCommand = command;
			// ExecuteAction reads mContext when it is invoked, so the button acts on whichever
			// context SetContext stored last.
			Command = new DelegateCommand(ExecuteAction);
		}

		#endregion

		#region Properties

		public DelegateCommand Command { get; private set; }

		public ICommonCommand CommonCommand => mCommand;

		public double OrderingPriority => mCommand.OrderingPriority;

		#endregion

		#region Command Handlers

		private void ExecuteAction()
		{
			mCommand.Execute(mContext);
		}

		#endregion

		#region ICommonCommandViewModel implementation

		public void SetContext(TCommandContext context)
		{
			mContext = context;
			if (mContext != null)
			{
				var commandStatus = mCommand.GetStatus(context);
				Title = commandStatus.Title;

				// Disabled keeps the button visible but greyed out; any availability other than
				// Disabled or Enabled hides and disables it.
				if (commandStatus.Availability == CommandAvailability.Disabled)
				{
					IsEnabled = false;
					IsVisible = true;
				}
				else if (commandStatus.Availability == CommandAvailability.Enabled)
				{
					IsVisible = true;
					IsEnabled = true;
				}
				else
				{
					IsEnabled = false;
					IsVisible = false;
				}
			}
			else
			{
				// With no context the button stays visible but disabled, with an empty title.
				Title = string.Empty;
				IsVisible = true;
				IsEnabled = false;
			}
		}

		public void RefreshWithCurrentContext() => SetContext(mContext);

		#endregion

		#region Fields

		readonly ICommand<TCommandContext> mCommand;
		TCommandContext mContext;

		#endregion

	}

}
