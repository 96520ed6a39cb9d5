/*
 * Sync queue presenter that reports whether the queue is visible, raises events when it opens and
 * closes, and has a Show method.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.UI.Items
{
	public interface IVersionControlSyncQueuePresenterService
		: IDispatcherObject<IVersionControlSyncQueuePresenterService>
	{
		bool IsSyncQueueVisible { get; }

		event EventHandler SyncQueueOpened;
		event EventHandler SyncQueueClosed;

		void Show();
	}
}
