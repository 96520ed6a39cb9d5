
/*
 * Names the repository sets that a provider or database context targets.
 */
namespace Connecter.Teamwork.DataAccess
{
	public enum TargetResources
	{
		ItemsTagsRepositories,
		WorkspaceEvents,
		SharedAttributes,
		LocalDatabase,
		LocalAndSharedAttributes
	}

}
