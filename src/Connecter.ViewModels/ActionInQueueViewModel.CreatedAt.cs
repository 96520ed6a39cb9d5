using System;

namespace Connecter.ViewModels
{
	/// <summary>
	/// The row's creation time is its action's (IContainCreatedAt, by which rows are ordered), and
	/// its date column shows it.
	/// </summary>
	internal partial class ActionInQueueViewModel<TAction>
	{
		public DateTime CreatedAt
		{
			get { return Action.CreatedAt; }
		}

		private void RefreshDateText()
		{
			DateText = DateTimeFormatter.Format(CreatedAt);
		}
	}
}
