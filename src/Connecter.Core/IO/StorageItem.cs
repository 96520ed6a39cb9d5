/*
 * Common base for stored files and folders, holding bin status and creation time set once at
 * construction; subclasses supply the web path through Path.
 */
using System;

namespace Connecter.IO
{
    public abstract class StorageItem
    {
        public bool IsInBin { get; private set; }
        public DateTime CreatedAt { get; private set; }

        public StorageItem(bool isInBin, DateTime createdAt)
        {
            IsInBin = isInBin;
            CreatedAt = createdAt;
        }

        public abstract WebResourcePath Path { get; }
    }
}
