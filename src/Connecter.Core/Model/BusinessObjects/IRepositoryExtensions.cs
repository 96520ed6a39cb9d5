/*
 * Extension helpers that answer inheritance questions for a repository by scanning its ancestors
 * for a color or show-files-in-subfolders setting flagged to apply on subfolders. They also split
 * a repository sequence by whether it is missing on disk.
 */
using Connecter.IO;

using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
	public static class IRepositoryExtensions
	{
		public static RepositoryColor GetParentColorWithApplyOnSuboflders(this IRepository repository)
		{
			// Takes the first ancestor, in the order Ancestors yields them, with a color marked to
			// apply on subfolders; a null Color is skipped before ApplyOnSubfolders is read.
			var colorParentRepository = repository.Ancestors().FirstOrDefault(a => a.Color != null && a.Color.ApplyOnSubfolders);
			if(colorParentRepository != null)
				return colorParentRepository.Color;
			return null;
		}

		public static IRepository GetParentWithShowFilesInSubfoldersAndApplyOnChildren(this IRepository repository)
		{
			return repository.Ancestors().FirstOrDefault(r => r.ShowFilesInSubfolders.IsEnabled && r.ShowFilesInSubfolders.ApplyOnSubfolders);
		}

		public static bool HasParentWithShowFilesInSubfoldersAndApplyOnSubfolders(this IRepository repository)
		{
			return repository.Ancestors().Any(r => r.ShowFilesInSubfolders.IsEnabled && r.ShowFilesInSubfolders.ApplyOnSubfolders);
		}
		
		public static bool ShouldIncludeChildRepositoriesWhenSupplying(this IRepository repository)
		{
			// The repository's own enabled setting is enough without its ApplyOnSubfolders flag,
			// but an ancestor's setting counts only when both flags are set.
			if (repository.ShowFilesInSubfolders.IsEnabled)
				return true;

			return HasParentWithShowFilesInSubfoldersAndApplyOnSubfolders(repository);
		}

		public static bool IsPartOfCloudFolderTree(this IRepository repository)
		{
			// Unlike the other ancestor checks, this one also tests the repository itself.
			return repository.AncestorsAndSelf().Any(r => r.IsCloudFolder);
		}

		public static System.Collections.Generic.IEnumerable<IRepository> MissingRepositories(this System.Collections.Generic.IEnumerable<IRepository> repositories)
		{
			// The filter is deferred, so IsMissingInFS is read when the result is enumerated, not
			// when this is called.
			return repositories.Where(r => r.IsMissingInFS);
		}

		public static System.Collections.Generic.IEnumerable<IRepository> NonMissingRepositories(this System.Collections.Generic.IEnumerable<IRepository> repositories)
		{
			return repositories.Where(r => !r.IsMissingInFS);
		}
	}
	
}
