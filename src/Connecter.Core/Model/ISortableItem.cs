/*
 * Declares the values items can be sorted by: file path, size, creation, access and write times,
 * and a float search relevance.
 */
using Connecter.IO;
using System;


namespace Connecter.Model
{
    public interface ISortableItem 
    {
        FilePath FilePath { get; }

        long ItemSize { get; }

        DateTime CreationTime { get; }

        DateTime LastAccessedTime { get; }

        DateTime LastWriteTime { get; }

        float SearchRelevance { get; }
    }
}
