/*
 * Repositories view contract that reports the selected repository and tests whether a directory
 * path is contained. It can also select a repository, or expand one by path asynchronously with
 * options.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.UI
{
	public interface IRepositoriesView
	{
		IRepository SelectedRepository { get; }
		bool IsRepositoryPathContained(DirectoryPath repositoryPath);

		void SelectRepository(IRepository repository);
		Task<ExpandRepositoryResult> ExpandRepositoryAsync(DirectoryPath repositoryPath, ExpandRepositoryOptions options);
	}
}
