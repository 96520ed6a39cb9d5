/*
 * Wraps one recently used repository path as a dropdown item whose command asks the owning
 * breadcrumb to open that path with SelectFolder.
 */
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.Items;

internal class RecentRepositoryPathViewModel : BaseViewModel
{
    private readonly RepositoryBreadcrumbViewModel mParent;

    public string RepositoryPath { get; private set; }

    public DelegateCommand SelectRepositoryPathCommand { get; private set; }

    /// <summary>
    /// The stored full path goes through the same validation and expansion as a typed path.
    /// </summary>
    private void SelectRepositoryPathCommandAction() { mParent.SelectFolder(RepositoryPath); }

    public RecentRepositoryPathViewModel(RepositoryBreadcrumbViewModel parent, string repositoryPath)
    {
        mParent = parent;
        RepositoryPath = repositoryPath;

        SelectRepositoryPathCommand = new DelegateCommand(SelectRepositoryPathCommandAction);
    }
}
