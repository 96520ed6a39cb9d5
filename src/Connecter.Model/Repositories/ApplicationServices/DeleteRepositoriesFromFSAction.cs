/*
 * Deletes the selected repository folders from disk after checking the remove-repository
 * permission and asking the user to confirm. The confirmation text depends on whether any selected
 * repository holds catalogued items. Progress callbacks wrap the whole action and each repository.
 * Failed deletions are counted instead of thrown, and one error message follows the loop.
 */
namespace Connecter.Model.Repositories.ApplicationServices
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;

	using Connecter.Model.BusinessObjects;
	using Connecter.Services;

	using sybelio.Diagnostics;

	internal class DeleteRepositoriesFromFSAction
	{
		readonly IMessageDialog mMessageDialog;
		readonly IPermissionsManager mPermissionsManager;
		readonly IRepositoriesManager mRepositoriesManager;
		readonly DeleteRepositoriesFromFSActionParams mParams;

		public DeleteRepositoriesFromFSAction(
			IMessageDialog messageDialog,
			IPermissionsManager permissionsManager,
			IRepositoriesManager repositoriesManager,
			DeleteRepositoriesFromFSActionParams prms)
		{
			this.mMessageDialog = messageDialog;
			this.mPermissionsManager = permissionsManager;
			this.mRepositoriesManager = repositoriesManager;
			this.mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			// Paired with OnActionFinished in the finally block, so listeners get both calls even
			// when permission is denied, the user declines, or an exception occurs.
			this.mParams.Progress.OnActionStarted();

			try
			{
				if (!this.HasWritePermissions())
				{
					await this.mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
					return;
				}

				bool hasReposWithCataloguedItems = await this.CheckForRepositoriesWithCataloguedItemsAsync();

				bool userConfirmedDelete = await this.AskUserToDeleteFoldersAsync(hasReposWithCataloguedItems);
				if (!userConfirmedDelete)
					return;

				await this.DeleteRepositoriesAsync();
			}
			catch (Exception ex)
			{
				// Exceptions are logged on a thread-pool task and not rethrown, so the awaiting
				// caller sees normal completion.
				Task.Run(() =>
				{
					Log.Error(ex, "Error while deleting repository from FS");
				});
			}
			finally
			{
				this.mParams.Progress.OnActionFinished();
			}
		}

		bool HasWritePermissions()
		{
			return this.mPermissionsManager.HasPermissionsFor(RepositoryPermissions.RemoveRepository);
		}

		/// <summary>
		/// Stops at the first repository that reports catalogued items; with three repositories
		/// where the second has items, the third is never queried. An empty list yields false.
		/// </summary>
		private async Task<bool> CheckForRepositoriesWithCataloguedItemsAsync()
		{
			bool result = false;
			foreach (IRepository repo in this.mParams.Repositories)
			{
				result = await this.mRepositoriesManager.HasCataloguedItemsInRepositoryAsync(repo.DirectoryPath);
				if (result)
					break;
			}

			return result;
		}

		private async Task<bool> AskUserToDeleteFoldersAsync(bool hasReposWithCataloguedItems)
		{
			// Build must run before the captions and message text are read from the builder.
			DeleteRepositoriesFromFSMessageBuilder msgBuilder = new DeleteRepositoriesFromFSMessageBuilder(
				this.mParams.MoveToRecycleBin, 
				hasReposWithCataloguedItems, 
				this.mParams.Repositories.Select(r => r.DirectoryPath).ToArray());

			msgBuilder.Build();

			MessageDialogOptions confirmationDialogOptions = new MessageDialogOptions()
			{
				MessageType = MessageDialogType.Question,
				ButtonOptions = MessageDialogButtonOption.YesNo,
				YesButtonCaption = msgBuilder.YesButtonCaption,
				NoButtonCaption = msgBuilder.NoButtonCaption,
				Message = msgBuilder.MessageText
			};

			MessageDialogResult result = await mMessageDialog.ShowDialogAsync(confirmationDialogOptions);

			// Any result other than Yes counts as declining, and nothing is deleted.
			return result == MessageDialogResult.Yes;
		}

		private async Task DeleteRepositoriesAsync()
		{
			int failedDeletionCount = 0;
			foreach (IRepository viewModel in this.mParams.Repositories)
			{
				try
				{
					// Each repository gets its own started/finished pair, with the finished call
					// in a finally block.
					this.mParams.Progress.OnActionStartedOn(viewModel);

					bool success = await this.TryDeleteRepositoryAsync(viewModel);

					if (!success)
						failedDeletionCount++;
				}
				finally
				{
					this.mParams.Progress.OnActionFinishedOn(viewModel);
				}
			}

			if (failedDeletionCount > 0)
				await this.NotifyUserForErrorsAsync(failedDeletionCount);
		}

		/// <summary>
		/// Logs the folder path and returns false instead of throwing, so one failed deletion does
		/// not stop the remaining ones.
		/// </summary>
		private async Task<bool> TryDeleteRepositoryAsync(IRepository viewModel)
		{
			try
			{
				await this.mRepositoriesManager.DeleteRepositoryFromFSAsync(viewModel, this.mParams.MoveToRecycleBin);
				return true;
			}
			catch (Exception ex)
			{
				Task.Run(() =>
				{
					Log.Error(ex, "Error while deleting repository {0} from FS", viewModel.DirectoryPath);
				});

				return false;
			}
		}

		private async Task NotifyUserForErrorsAsync(int failedDeletionCount)
		{
			// With 3 failures out of 3 repositories the "Could not delete folders" message
			// appears; 1 of 3 gives "some folders".
			if (failedDeletionCount == this.mParams.Repositories.Count())
			{
				await this.mMessageDialog.ShowErrorAsync("Could not delete folders.\nSomething went very wrong ...");
			}
			else
			{
				await this.mMessageDialog.ShowErrorAsync("Could not delete some folders.\nSomething went very wrong ...");
			}
		}
	}
}
