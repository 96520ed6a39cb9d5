/*
 * Holds the ordering priority that each kind of data provider reports for saving changes, one
 * value per resource kind, spaced 50 apart from 50 to 550.
 */
using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
	internal static class DataProviderSavingChangedOrderingPriorities
	{
		public static double RootRepositories = 50;

		public static double RepositoryAttributes = 100;

		public static double Tags = 150;

		public static double TagAttributes = 200;

		public static double Items = 250;

		/// <summary>
		/// Both custom property providers report this value, so definitions and instances share one
		/// priority.
		/// </summary>
		public static double ItemAttributes = 300;

		public static double ItemPreviews = 350;

		public static double ItemVersions = 400;

		public static double DynamicSubsets = 450;

		public static double ItemCollections = 500;

		public static double ItemFeedback = 550;
	}
}
