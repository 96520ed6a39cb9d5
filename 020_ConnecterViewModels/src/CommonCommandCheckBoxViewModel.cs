using Connecter.Model;

namespace Connecter.ViewModels
{
	/// <summary>
	/// Check box that mirrors a command's availability; toggling it by the user runs the command,
	/// while updates pushed from SetContext do not.
	/// </summary>
	internal class CommonCommandCheckBoxViewModel<TCommandContext> : CommonCommandCheckBoxViewModelBase, ICommonCommandViewModel<TCommandContext> where TCommandContext : class
	{

		#region Constructors

		public CommonCommandCheckBoxViewModel(ICommonCommand<TCommandContext> command)
		{
			mCommand = command;
			mIsEnabled = true;

			mOnIsCheckedChangedGuard = new EventCascadeGuard();
		}

		#endregion

		#region ICommonCommandViewModel implementation

		public void SetContext(TCommandContext context)
		{
			mContext = context;

			// Changes to IsChecked made here are guarded so OnIsCheckedChanged does not execute
			// the command while the state is being synced from the context.
			mOnIsCheckedChangedGuard.ActivateFor(() =>
			{
				if (mContext != null)
				{
					var commandStatus = mCommand.GetStatus(context);
					Title = commandStatus.Title;

					// ReadonlyVisible shows the box unchecked and EnabledVisible shows it checked;
					// any other availability hides it.
					if (commandStatus.Availability == CommonCommandAvailability.ReadonlyVisible)
					{
						IsVisible = true;
						IsChecked = false;
					}
					else if (commandStatus.Availability == CommonCommandAvailability.EnabledVisible)
					{
						IsVisible = true;
						IsChecked = true;
					}
					else
					{
						IsVisible = false;
					}
				}
				else
				{
					// A null context clears the title and hides the box.
					Title = string.Empty;
					IsVisible = false;
				}
			}, null);
		}

		#endregion

		#region Overridden Methods

		protected override void OnIsCheckedChanged()
		{
			// Runs the command only when the change did not come from SetContext.
			mOnIsCheckedChangedGuard.Guard(() =>
			{
				mCommand.Execute(mContext);
			});
		}

		#endregion

		#region Fields

		private readonly ICommonCommand<TCommandContext> mCommand;
		private TCommandContext mContext;

		readonly EventCascadeGuard mOnIsCheckedChangedGuard;

		#endregion

	};

}
