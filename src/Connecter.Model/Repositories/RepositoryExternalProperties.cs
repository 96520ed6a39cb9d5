/*
 * Holds the key string for a repository's children-loaded external property.
 */
namespace Connecter.Model.Repositories
{
	internal static class RepositoryExternalProperties
	{
		public const string AreChildrenLoaded = "AreChildrenLoadedExternalProperty";
	}
}
