/*
 * Repository load options: none, skip attributes, or skip the root-workspace query.
 */
namespace Connecter.Model.Repositories
{
	public enum RepositoryLoadOptions
	{
		None,
		SkipAttributes,
		SkipkIsRootWorkspaceQuery
	}
}
