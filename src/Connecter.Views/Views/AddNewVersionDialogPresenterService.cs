/*
 * Opens the add-new-version dialog as a shared export. Show hands the options to the base class's
 * ShowWithWindow, which gets its window from the CreateWindow override and returns the user's
 * choice.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Items;

namespace Connecter.Views
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IAddNewVersionDialogPresenterService))]
	internal class AddNewVersionDialogPresenterService : DialogPresenterServiceBase<IAddNewVersionDialogPresenterService, AddNewVersionDialogOptions>, IAddNewVersionDialogPresenterService
	{
		[ImportingConstructor]
		public AddNewVersionDialogPresenterService(IDispatcherService dispatcherService)
			: base(dispatcherService)
		{
		}

		/// <summary>
		/// Show runs synchronously and returns whatever choice ShowWithWindow reports.
		/// </summary>
		public DialogUserChoice Show(AddNewVersionDialogOptions options)
		{
			return ShowWithWindow(options);
		}

		/// <summary>
		/// Each call builds a new AddNewVersionDialog from the given options.
		/// </summary>
		protected override Window CreateWindow(AddNewVersionDialogOptions options)
		{
			return new AddNewVersionDialog(options);
		}

		/// <summary>
		/// This member and the two events pass straight through to the base class's state and
		/// events.
		/// </summary>
		bool IDialogPresenterService.IsDialogOpened { get { return base.IsDialogOpened; } }

		event EventHandler IDialogPresenterService.DialogOpened
		{
			add { base.DialogOpened += value; }
			remove { base.DialogOpened -= value; }
		}

		event EventHandler IDialogPresenterService.DialogClosed
		{
			add { base.DialogClosed += value; }
			remove { base.DialogClosed -= value; }
		}
	}
}
