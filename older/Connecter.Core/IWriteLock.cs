/*
 * Lock that extends IReadLock with AcquireWrite and is IDisposable, so it fits a using block.
 */
using System;

namespace Connecter
{
	public interface IWriteLock : IReadLock, IDisposable
    {
        void AcquireWrite();
	}
}
