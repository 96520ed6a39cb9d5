/*
 * Holds the counts and the current asset of an asset sync and builds a one-line status text from
 * them, or a preparing message while no asset is current.
 */
using Connecter.Model.BusinessObjects;
using System.Text;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	internal class SyncAssetsData
	{
		public int AllAssetsCount;

		public int SynchronizedAssetsCount;

		public IBaseItem CurrentAsset;

		public SyncAssetsAction CurrentAction;

		public SyncAssetsData()
		{
			CurrentAction = SyncAssetsAction.None;
		}

		public string GetStatusMessage()
		{
			var sb = new StringBuilder();
			if (CurrentAsset == null)
			{
				sb.AppendFormat("Preparing sync...");
				return sb.ToString();
			}
			sb.AppendFormat("Now syncing \"{0}\"", CurrentAsset.FileName.Value);
			// The current asset is excluded from the queue: 10 total with 3 done leaves 6, and the
			// suffix appears only when this is above zero.
			var leftAssetsInQueue = AllAssetsCount - SynchronizedAssetsCount - 1;
			if (leftAssetsInQueue > 0)
				sb.AppendFormat(" (+ {0} more in the queue)", leftAssetsInQueue);
			return sb.ToString();
		}
	}
}
