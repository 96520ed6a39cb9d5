/*
 * Holds the name of the Value property as a string.
 */
namespace Connecter.Model.BusinessObjects
{
	public static class RepositoryAttributeProperties
	{
		public static readonly string Value = "Value";
	}
}
