/*
 * Adds convenience overloads that feed an IHashGenerator from a byte array or from a file opened
 * through an IFileSystem; each async variant runs its synchronous one on the thread pool, and each
 * FilePath overload forwards its FullPath.
 */
using System.IO;
using System.Threading.Tasks;
using ds = sybelio;

namespace Connecter.Cryptography
{
    public static class IHashGeneratorExtensions
    {
        public static THash GenerateHash<THash>(this IHashGenerator<THash> generator, byte[] bytes) where THash : IHash
        {
            // Wraps the array in a MemoryStream that is disposed once the hash is returned.
            using (var stream = new MemoryStream(bytes))
            {
                return generator.GenerateHash(stream);
            }
        }

        public static Task<THash> GenerateHashAsync<THash>(this IHashGenerator<THash> generator, byte[] bytes) where THash : IHash
        {
            // The array is hashed later on a pool thread, so it must stay unchanged until the task
            // completes.
            return Task.Run(() => generator.GenerateHash(bytes));
        }

        public static THash GenerateFileHash<THash>(this IHashGenerator<THash> generator, ds.IO.IFileSystem fileSystem, string filePath) where THash : IHash
        {
            // Opens the file read-only with FileShare.Read, so other readers may open it during
            // hashing but writers may not; the stream closes after hashing.
            using (var stream = fileSystem.OpenFileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return generator.GenerateHash(stream);
            }
        }

        public static Task<THash> GenerateFileHashAsync<THash>(this IHashGenerator<THash> generator, ds.IO.IFileSystem fileSystem, string fullPath) where THash : IHash
        {
            return Task.Run(() => generator.GenerateFileHash(fileSystem, fullPath));
        }

        public static THash GenerateFileHash<THash>(this IHashGenerator<THash> generator, ds.IO.IFileSystem fileSystem, IO.FilePath filePath) where THash : IHash
        {
            return generator.GenerateFileHash(fileSystem, filePath.FullPath);
        }

        public static Task<THash> GenerateFileHashAsync<THash>(this IHashGenerator<THash> generator, ds.IO.IFileSystem fileSystem, IO.FilePath filePath) where THash : IHash
        {
            return generator.GenerateFileHashAsync(fileSystem, filePath.FullPath);
        }
    }
}
