/*
 * Shows a checkable command as a check box whose title, visibility and checked state come from the
 * command's status for the current context, and runs the command when the user toggles it.
 * SetContext applies the status inside the guard's ActivateFor, while the toggle handler executes
 * the command inside Guard on the same EventCascadeGuard instance.
 */
using Connecter.Model;

namespace Connecter.ViewModels
{
	internal class CommonCommandCheckBoxViewModel<TCommandContext> : CheckableCommandViewModel, ICommonCommandViewModel<TCommandContext> where TCommandContext : class
	{

		#region Constructors

		public CommonCommandCheckBoxViewModel(ICheckableCommand<TCommandContext> command)
			: base(command.CommandType)
		{
			mCommand = command;
			mIsEnabled = true;

			mOnIsCheckedChangedGuard = new EventCascadeGuard();
		}

		#endregion

		#region ICommonCommandViewModel implementation

		public void SetContext(TCommandContext context)
		{
			// Stored before the status update so that RefreshWithCurrentContext and
			// OnIsCheckedChanged later use this context.
			mContext = context;

			mOnIsCheckedChangedGuard.ActivateFor(() =>
			{
				if (mContext != null)
				{
					var commandStatus = mCommand.GetStatus(context);
					Title = commandStatus.Title;

					// Enabled and Disabled show the box with the command's checked state; any other
					// availability hides it.
					if (commandStatus.Availability == CommandAvailability.Disabled)
					{
						IsVisible = true;
						IsChecked = commandStatus.IsChecked;
					}
					else if (commandStatus.Availability == CommandAvailability.Enabled)
					{
						IsVisible = true;
						IsChecked = commandStatus.IsChecked;
					}
					else
					{
						// IsChecked keeps its previous value while the box is hidden.
						IsVisible = false;
					}
				}
				else
				{
					Title = string.Empty;
					// A null context hides the box, whereas the button view model keeps it visible
					// and disabled.
					IsVisible = false;
				}
			}, null);
		}

		public void RefreshWithCurrentContext() => SetContext(mContext);

		public ICommonCommand CommonCommand => mCommand;

		public double OrderingPriority => mCommand.OrderingPriority;

		#endregion

		#region Overridden Methods

		protected override void OnIsCheckedChanged()
		{
			mOnIsCheckedChangedGuard.Guard(() =>
			{
				mCommand.Execute(mContext);
			});
		}

		#endregion

		#region Fields

		private readonly ICheckableCommand<TCommandContext> mCommand;
		private TCommandContext mContext;

		readonly EventCascadeGuard mOnIsCheckedChangedGuard;

		#endregion

	};

}
