/*
 * Declares a user with a local ID and a separate ID on the web.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
	public interface IUser
	{
		long ID { get; }
		string Name { get; }
		long IDOnWeb { get; }
	}
}
