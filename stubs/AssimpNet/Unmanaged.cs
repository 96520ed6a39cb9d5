// Stand-in for AssimpNet's native-library handle (Assimp.Unmanaged): here the importer binds to
// the system's libassimp.so.5 by name, so the probing paths are only kept.
using System.Collections.Generic;

namespace Assimp.Unmanaged
{
    public sealed class AssimpLibrary
    {
        public static AssimpLibrary Instance { get; } = new AssimpLibrary();

        public UnmanagedLibraryResolver Resolver { get; } = new UnmanagedLibraryResolver();

        private AssimpLibrary() { }
    }

    public sealed class UnmanagedLibraryResolver
    {
        private readonly List<string> mProbingPaths = new List<string>();

        /// <summary>
        /// Folders searched for the native library, replacing any given before.
        /// </summary>
        public void SetProbingPaths(params string[] paths)
        {
            mProbingPaths.Clear();
            mProbingPaths.AddRange(paths);
        }
    }
}
