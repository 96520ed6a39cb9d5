/*
 * Extension methods that read, write and remove one long value kept in a DataSet under the shared
 * key "LastAssetID".
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	// DataSets extensions class for 'SendingItemsStep'
	internal static class SendingItemsStepDataSetExtensions
	{
		/* Identifiers */

		public static long GetLastAssetID(this DataSet dataSet)
		{
			// Passes 0 as the fallback value to TryGetLong.
			return dataSet.TryGetLong("LastAssetID", 0L);
		}

		public static void SetLastAssetID(this DataSet dataSet, long value)
		{
			dataSet.SetLong("LastAssetID", value);
		}

		public static void RemoveLastAssetID(this DataSet dataSet)
		{
			dataSet.Remove("LastAssetID");
		}
	}
}
