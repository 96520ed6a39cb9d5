/*
 * Lets database contexts that share one SharedResources instance also share one workspace lock,
 * counted per access mode. The first context opened in a mode acquires the lock from the workspace
 * and stores a counter object in SharedResources. Later contexts reuse that lock and increase the
 * count. Dispose decreases the count and releases the lock when it reaches zero. For read-write
 * contexts, SaveChanges also calls AcquireWrite on the shared lock before saving.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using Connecter.Model;
using sybelio;


namespace Connecter.Teamwork.DataAccess
{

	internal abstract class SharedDatabaseContextBase : DatabaseContextBase
	{
		private sealed class ActiveReadersInfo
		{
			public int ReadersCount;
			public readonly IDisposable ResourceLock;
			
			public ActiveReadersInfo(IDisposable resourceLock)
			{
				ResourceLock = resourceLock;
			}
		}


		private sealed class ActiveWritersInfo
		{
			public int WritersCount;
			public readonly IDisposable ResourceLock;


			public ActiveWritersInfo(IDisposable resourceLock)
			{
				ResourceLock = resourceLock;
			}

		}


		protected SharedResources SharedResources { get; private set; }
		private readonly IServerlessTeamworkWorkspace mTeamworkWorkspace;
		private IDisposable mResourceLock;
		/// <summary>
		/// Static, so a single monitor serializes the counting for every instance of every derived
		/// context.
		/// </summary>
		private static object mLock = new object();


		public SharedDatabaseContextBase(IServerlessTeamworkWorkspace workspace, DbConnection connection, SharedResources sharedResources)
			: base(connection)
		{
			mTeamworkWorkspace = workspace;
			SharedResources = sharedResources;
		}


		protected override void OnInitialize(DatabaseAccessMode accessMode)
		{
			if (accessMode == DatabaseAccessMode.ReadWrite)
				lock (mLock)
				{
					// Example: two read-write contexts on one SharedResources. The first acquires
					// the lock (count 1), the second reuses it (count 2). Disposing one leaves
					// count 1 and keeps the lock; disposing the other reaches 0, disposes the lock
					// and removes the counter.
					ActiveWritersInfo writersInfo = SharedResources.GetResourceObject<ActiveWritersInfo>();
					if (writersInfo != null)
					{
						++writersInfo.WritersCount;
						mResourceLock = writersInfo.ResourceLock;
					}
					else
					{
						mResourceLock = mTeamworkWorkspace.AcquireWriteLock();
						writersInfo = new ActiveWritersInfo(mResourceLock);
						++writersInfo.WritersCount;
						SharedResources.AddResourceObject(writersInfo, false);
					}
				}
			else
				lock (mLock)
				{
					ActiveReadersInfo readersInfo = SharedResources.GetResourceObject<ActiveReadersInfo>();
					if (readersInfo != null)
					{
						++readersInfo.ReadersCount;
						mResourceLock = readersInfo.ResourceLock;
					}
					else
					{
						mResourceLock = mTeamworkWorkspace.AcquireReadLock();
						readersInfo = new ActiveReadersInfo(mResourceLock);
						++readersInfo.ReadersCount;
						SharedResources.AddResourceObject(readersInfo, false);
					}
				}
		}


		public override int SaveChanges()
		{
			if (AccessMode == DatabaseAccessMode.ReadWrite)
			{
				// Requires that the lock returned by AcquireWriteLock implements IWriteLock.
				// AcquireWrite is called on every save.
				IWriteLock writeLock = (IWriteLock)mResourceLock;
				writeLock.AcquireWrite();
			}
			int changesAmount = base.SaveChanges();

			return changesAmount;
		}


		protected override void Dispose(bool disposing)
		{
			// The EF context is disposed before the lock count is lowered.
			base.Dispose(disposing);

			if (disposing)
				if (AccessMode == DatabaseAccessMode.ReadWrite)
					lock (mLock)
					{
						// Relies on OnInitialize having registered the counter for the same access
						// mode.
						ActiveWritersInfo writersInfo = SharedResources.GetResourceObject<ActiveWritersInfo>();
						--writersInfo.WritersCount;
						if (writersInfo.WritersCount == 0)
						{
							mResourceLock.Dispose();
							SharedResources.RemoveResourceObject<ActiveWritersInfo>();
						}
					}
				else
					lock (mLock)
					{
						ActiveReadersInfo readersInfo = SharedResources.GetResourceObject<ActiveReadersInfo>();
						--readersInfo.ReadersCount;
						if (readersInfo.ReadersCount == 0)
						{
							mResourceLock.Dispose();
							SharedResources.RemoveResourceObject<ActiveReadersInfo>();
						}
					}
		}
	}

}
