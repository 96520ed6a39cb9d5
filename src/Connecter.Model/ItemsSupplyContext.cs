using System.Threading;

namespace Connecter.Model
{
	/// <summary>
	/// The context of an items supply action that is being performed at the moment.
	/// </summary>
	internal class ItemsSupplyContext
	{
		/// <summary>
		/// Gets or sets filter with which items must satisfy to be allowed to be supplied.
		/// </summary>
		public sybelio.IO.FilesFilter GlobalFileTypesIncludeFilter { get; private set; }

		/// <summary>
		/// Gets or sets the subscription of the context.
		/// </summary>
		public SupplySubscription<IItemsContainer> Subscription { get; private set; }

		/// <summary>
		/// Gets a cancellation token of the subscription.
		/// </summary>
		public CancellationToken CancellationToken => Subscription.CancellationToken;

		/// <summary>
		/// Holds one supply run's subscription and filter so background work reads one consistent
		/// pair.
		/// </summary>
		public ItemsSupplyContext(SupplySubscription<IItemsContainer> subscription, sybelio.IO.FilesFilter globalFileTypesIncludeFilter)
		{
			Subscription = subscription;
			// Built once per run from the global file types list, so changes to that list apply
			// only to later runs.
			GlobalFileTypesIncludeFilter = globalFileTypesIncludeFilter;
		}
	}
}
