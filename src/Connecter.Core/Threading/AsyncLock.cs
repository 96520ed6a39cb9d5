/*
 * Provides a single async lock by sending every request for the same private key to
 * AsyncLock<object>, so all callers wait in one FIFO queue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Threading
{
	public class AsyncLock : IAsyncLock
	{
		private readonly object mObject;
		private readonly AsyncLock<object> mAsyncLock;

		public AsyncLock()
		{
			mObject = new object();
			mAsyncLock = new AsyncLock<object>();
		}

		public Task<IDisposable> AcquireLockAsync()
		{
			return mAsyncLock.AcquireLockAsync(mObject, CancellationToken.None);
		}

		public Task<IDisposable> AcquireLockAsync(CancellationToken cancellation)
		{
			return mAsyncLock.AcquireLockAsync(mObject, cancellation);
		}
	}
}
