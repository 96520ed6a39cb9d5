/*
 * A versioned update step that runs against a database given by its full file path.
 */
namespace Connecter.DataAccess
{
	public interface IDatabaseUpdate
	{
		int Version { get; }

		bool UpdateDatabase(string databaseFullPath);
	}
}
