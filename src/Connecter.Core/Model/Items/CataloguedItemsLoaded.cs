/*
 * Two domain events for loading catalogued items: one carries the loaded items, the other carries
 * the exception that ended the load.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
	public class CataloguedItemsLoaded : IDomainEvent
	{
		public IEnumerable<IBaseItem> Items { get; private set; }
		public CataloguedItemsLoaded(IEnumerable<IBaseItem> items)
		{
			Items = items;
		}
	}

	public class CataloguedItemsLoadingFailed : IDomainEvent
	{
		public Exception Exception { get; private set; }
		public CataloguedItemsLoadingFailed(Exception ex)
		{
			Exception = ex;
		}
	}
}
