/*
 * Declares a disposable pair of task schedulers, one for writers and one for readers.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Threading
{
	public interface IReadersWritersTaskSchedulerPair : IDisposable
	{
		TaskScheduler WritersTaskScheduler { get; }
		TaskScheduler ReadersTaskScheduler { get; }
	}
}
