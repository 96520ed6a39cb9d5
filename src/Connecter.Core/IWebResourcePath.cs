/*
 * Describes a web resource path by its name and three string forms of its full path.
 */
namespace Connecter
{
    public interface IWebResourcePath
    {
        string Name { get; }

        string FullPath { get; }

        string FullPathLowerCase { get; }

        string FullPathStartingWithSlashPrefix { get; }
    }
}
