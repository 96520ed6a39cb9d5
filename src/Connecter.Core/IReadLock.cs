using System;

namespace Connecter
{
    /// <summary>
    /// A shared read lock; disposing it releases the lock.
    /// </summary>
    public interface IReadLock : IDisposable
    {
    }
}
