/*
 * Exposes task schedulers for readers and for writers from one disposable object.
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
