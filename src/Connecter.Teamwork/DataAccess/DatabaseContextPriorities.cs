/*
 * Holds the Priority values that database context classes return; the main context has the highest
 * value, 30.
 */
namespace Connecter.Teamwork.DataAccess
{

	internal static class DatabaseContextPriorities
	{
		public static int Low = 0;
		public static int LocalDatabaseContextPriority = 20;
		public static int AttibutesDatabaseContextPriority = 25;
		public static int MainDatabaseContextPriority = 30;
	}

}
