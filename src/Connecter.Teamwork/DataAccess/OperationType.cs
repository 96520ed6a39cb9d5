/*
 * Two kinds of workspace operation a context carries: Query or Command.
 */
namespace Connecter.Teamwork.DataAccess
{
	enum OperationType
	{
		Query,
		Command
	}
}
