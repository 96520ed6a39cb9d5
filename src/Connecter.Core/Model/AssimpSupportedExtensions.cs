/*
 * Answers whether a file extension is one of a fixed set of model formats. The check is
 * case-insensitive and runs against a set built once, when the class is first used. Both Contains
 * overloads and Extensions read that one shared set.
 */
using Connecter.IO;
using System.Collections.Generic;

namespace Connecter.Model
{
    /// <summary>Assimp supported extensions.</summary>
    /// <remarks>http://assimp.sourceforge.net/main_features_formats.html</remarks>
    public static class AssimpSupportedExtensions
    {
        /// <summary>
        /// Entries carry the leading dot, so ".obj" and ".OBJ" match but "obj" does not. The
        /// OrdinalIgnoreCase comparer gives the case-insensitivity, and a repeated entry such as
        /// ".mdl" is stored once.
        /// </summary>
        private static HashSet<string> msExtension = new HashSet<string>(
            new[]
            {
                ".dae",
                ".blend",
                ".3ds",
                ".ase",
                ".obj",
                ".ifc",
                ".xgl",
                ".zgl",
                ".ply",
                ".lwo",
                ".lws",
                ".lxo",
                ".stl",
                ".x",
                ".ac",
                ".ms3d",
                ".cob",
                ".scn",
                ".bvh",
                ".xml",
                ".irrmesh",
                ".mdl",
                ".md2",
                ".md3",
                ".pk3",
                ".b3d",
                ".q3d",
                ".q3s",
                ".nff",
                ".off",
                ".raw",
                ".ter",
                ".mdl",
                ".hmp",
                ".ndo",
                ".dxf",
                ".csm",
                ".irr",
                ".mdc",
                ".smd",
                ".vta",
                ".m3",
                ".3d",
                ".md5",
                ".c4d",
                ".fbx",
                ".md5mesh"
            }, System.StringComparer.OrdinalIgnoreCase);

        /// <summary>All Assimp supported extensions.</summary>
        public static IEnumerable<string> Extensions
        {
            // Hands back the set itself, so enumeration follows hash-set order rather than the
            // order listed above.
            get { return msExtension; }
        }

        /// <summary>Checks whether the extenion is Assimp supported.</summary>
        /// <param name="extension">Extension.</param>
        public static bool Contains(string extension)
        {
            return msExtension.Contains(extension);
        }

        /// <summary>Checks whether the extenion is Assimp supported.</summary>
        /// <param name="extension">Extension.</param>
        public static bool Contains(FileExtension extension)
        {
            // Matches on the wrapped Value string, so the same leading-dot and case rules apply as
            // for the string overload.
            return msExtension.Contains(extension.Value);
        }
    }
}
