/*
 * Lists the kinds of database validation failure, each with a fixed numeric value.
 */
namespace Connecter.DataAccess
{
	public enum DatabaseValidationErrorType
	{
		IntegrityError = 0,
		ForeighKeyError = 1,
		InvalidDatabaseFile = 2
	}
}
