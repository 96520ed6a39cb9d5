/*
 * Adds write acquisition to a read lock; being IDisposable, it can be used in a using block.
 */
using System;

namespace Connecter
{
    public interface IWriteLock : IReadLock, IDisposable
    {
        void AcquireWrite();
    }
}
