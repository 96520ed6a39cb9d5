/*
 * Runs async actions one at a time. Each call waits for a shared AsyncLock and holds it until the
 * action's task finishes, so calls run in the order the lock grants them. The using block releases
 * the lock even when the action throws.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Threading
{
	public class AsyncActionsQueue
	{
		public AsyncActionsQueue()
		{
		}

		public async Task ExecuteAsync(Func<Task> asyncAction)
		{
			using (await mLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
			{
				await asyncAction().ConfigureAwait(continueOnCapturedContext: false);
			}
		}

		public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> asyncAction)
		{
			using (await mLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
			{
				return await asyncAction().ConfigureAwait(continueOnCapturedContext: false);
			}
		}

		private readonly AsyncLock mLock = new AsyncLock();
	}
}
