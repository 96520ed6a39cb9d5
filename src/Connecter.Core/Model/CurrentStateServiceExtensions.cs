/*
 * Convenience wrappers over ICurrentStateService. The single-item overloads wrap one path or item
 * in a one-element array and forward to the collection methods. The Async variants pass the same
 * work as a delegate to SendWorkAsync at DispatcherPriority.Normal and return its task, while the
 * synchronous ones call the service directly.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Connecter.Model
{
	public static class CurrentStateServiceExtensions
	{
		public static void RemoveItemPathFromIsolatedView(this ICurrentStateService stateService, FilePath itemPath)
		{
			stateService.RemoveItemPathsFromIsolatedView(new FilePath[] { itemPath });
		}

		public static Task RemoveItemPathFromIsolatedViewAsync(this ICurrentStateService stateService, FilePath itemPath)
		{
			// The removal is the same as in the synchronous overload, but it is wrapped in a
			// delegate for SendWorkAsync rather than called directly.
			return stateService.SendWorkAsync(() => stateService.RemoveItemPathsFromIsolatedView(new FilePath[] { itemPath }), DispatcherPriority.Normal);
		}

		public static bool EnterReferencesViewItemsMode(this ICurrentStateService stateService, IBaseItem item)
		{
			return stateService.EnterReferencesViewItemsMode(new IBaseItem[] { item });
		}

		/// <summary>
		/// The params overload lets callers pass paths one by one.
		/// </summary>
		public static bool EnterIsolateViewItemsMode(this ICurrentStateService stateService, params FilePath[] itemPaths)
		{
			return stateService.EnterIsolateViewItemsMode(itemPaths);
		}


		public static Task<DirectoryPath> GetSelectedRepositoryPathAsync(this ICurrentStateService stateService)
		{
			// When no repository is selected, the task yields DirectoryPath.Empty rather than
			// dereferencing null. Both reads of SelectedRepository happen inside the delegate.
			return stateService.SendWorkAsync(() => stateService.SelectedRepository == null ? DirectoryPath.Empty : stateService.SelectedRepository.DirectoryPath, DispatcherPriority.Normal);
		}

		public static Task SelectRepositoryAsync(this ICurrentStateService stateService, IRepository repository)
		{
			// A null repository is forwarded unchanged, so it clears SelectedRepository.
			return stateService.SendWorkAsync(s => s.SelectedRepository = repository, DispatcherPriority.Normal);
		}


		public static Task<bool> EnterIsolateViewItemsModeAsync(this ICurrentStateService stateService, params FilePath[] itemPaths)
		{
			return stateService.SendWorkAsync((s) => s.EnterIsolateViewItemsMode(itemPaths), DispatcherPriority.Normal);
		}

		public static Task<bool> EnterIsolateViewItemsModeAsync(this ICurrentStateService stateService, IEnumerable<FilePath> itemPaths)
		{
			// itemPaths is captured by the lambda and not copied, so a lazy sequence is not
			// enumerated by this method.
			return stateService.SendWorkAsync((s) => s.EnterIsolateViewItemsMode(itemPaths), DispatcherPriority.Normal);
		}
	}
}
