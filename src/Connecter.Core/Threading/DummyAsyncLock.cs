/*
 * Satisfies IAsyncLock without any exclusion: every request completes at once with one shared
 * disposable, and disposing it does nothing else.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Threading
{
	public class DummyAsyncLock : IAsyncLock
	{
		public static readonly IAsyncLock Instance = new DummyAsyncLock();

		private DummyAsyncLock()
		{
		}

		public Task<IDisposable> AcquireLockAsync()
		{
			return Task.FromResult(DummyLock.Instance);
		}

		public Task<IDisposable> AcquireLockAsync(CancellationToken cancellation)
		{
			return Task.FromResult(DummyLock.Instance);
		}

		private class DummyLock : IDisposable
		{
			public static readonly IDisposable Instance = new DummyLock();

			private DummyLock()
			{
			}

			public void Dispose()
			{
				GC.SuppressFinalize(this);
			}
		}
	}
}
