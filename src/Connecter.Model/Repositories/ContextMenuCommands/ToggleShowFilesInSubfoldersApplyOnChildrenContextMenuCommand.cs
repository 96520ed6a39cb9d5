/*
 * Provides the checkable Apply on Subfolders subcommand, which flips whether a repository's
 * show-files-in-subfolders setting also applies to its children. GetStatus shows it only for one
 * repository with children, disables it when the setting itself is off, and sets the check mark
 * from ApplyOnSubfolders. Execute selects the target if needed and asks the repositories manager
 * to store the flipped value.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof (ICheckableRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ToggleShowFilesInSubfoldersApplyOnChildrenContextMenuCommand : CheckableRepositoriesContextMenuCommandBase
	{
		public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group7; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.ToggleShowFilesInSubfoldersApplyOnChildren; }
		}

		public override CheckableCommandFlags Flags
		{
			get { return CheckableCommandFlags.Subcommand; }
		}

		readonly ICurrentStateService mCurrentStateService;
		readonly IRepositoriesManager mRepositoriesManager;

		[ImportingConstructor]
		public ToggleShowFilesInSubfoldersApplyOnChildrenContextMenuCommand(ICurrentStateService currentStateService, IRepositoriesManager repositoriesManager)
		{
			mCurrentStateService = currentStateService;
			mRepositoriesManager = repositoriesManager;

			// Because the instance is shared, it subscribes once; every
			// RepositoryShowFilesInSubfoldersChanged message then triggers RaiseRequiresRefresh.
			MessageBus.RegisterEventHandler<RepositoryShowFilesInSubfoldersChanged>(OnShowFilesInSubfoldersChangedDomainEventHandler);
		}


		public override CheckableCommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			if (IsVisible(ctx))
			{
				return IsEnabled(ctx)
					       ? CheckableCommandStatus.Enabled("Apply on Subfolders", IsChecked(ctx))
					       : CheckableCommandStatus.Disabled("Apply on Subfolders", IsChecked(ctx));
			}

			return CheckableCommandStatus.NotAvailable;
		}

		public override void Execute(RepositoriesContextMenuCommandContext ctx)
		{
			// Selecting the target first makes it the current repository when the command runs
			// from a node that is not already selected.
			if (ctx.TargetNode.IsSelected == false)
			{
				mCurrentStateService.SelectedRepository = ctx.Target;
			}

			ToggleApplyOnSubfolders(ctx.Target);
		}
		

		bool IsChecked(RepositoriesContextMenuCommandContext ctx)
		{
			return ctx.Target.ShowFilesInSubfolders.ApplyOnSubfolders;
		}

		bool IsEnabled(RepositoriesContextMenuCommandContext ctx)
		{
			return ctx.Target.ShowFilesInSubfolders.IsEnabled;
		}

		bool IsVisible(RepositoriesContextMenuCommandContext ctx)
		{
			return ctx.ContainsSingleRepository && ctx.Target.ChildrenCount > 0;
		}

		/// <summary>
		/// Declared async void with a catch that logs, since a failure in the manager call would
		/// otherwise escape on the calling context; the stored value is the inverse of the current
		/// ApplyOnSubfolders.
		/// </summary>
		async void ToggleApplyOnSubfolders(IRepository repository)
		{
			try
			{
				var newValue = repository.ShowFilesInSubfolders.ApplyOnSubfolders == false;
				await mRepositoriesManager.EnableShowFilesInSubfoldersAsync(repository, newValue);
			}
			catch (Exception exc)
			{
				Log.Error(exc, "exception while changing ShowFilesInSubfolders.ApplyOnSubfolders");
			}
		}

		void OnShowFilesInSubfoldersChangedDomainEventHandler(RepositoryShowFilesInSubfoldersChanged evnt)
		{
			RaiseRequiresRefresh();
		}
	}
}
