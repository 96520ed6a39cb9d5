/*
 * Supplies a shared IPathConverter export whose conversion passes every file path through
 * unchanged.
 */
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Personal
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPathConverter))]
    class PathConverter :IPathConverter
    {
        public bool TryConvertFilePath(FilePath path, out FilePath result)
        {
            // The result is the input itself, and success is unconditional.
            result = path;
            return true;
        }
    }
}
