/*
 * Describes where a texture referenced by an Assimp material comes from: an embedded texture
 * addressed by index, an external file, or nothing. Paths starting with '*' count as embedded and
 * are parsed by FromEmbeddedPath, which returns the shared None instance when parsing fails. The
 * private constructor means instances come only from the factory methods and None. The extension
 * class treats null and None alike, so callers can test either with one call.
 */
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    class AssimpTexturePath
    {
        /// <summary>
        /// A leading asterisk marks an embedded reference. Calling this with a null path throws a
        /// NullReferenceException.
        /// </summary>
        public static bool IsPathToEmbeddedTexture(string path)
        {
            return path.StartsWith("*");
        }

        public static AssimpTexturePath FromEmbeddedPath(string path)
        {
            int index;
            // Parses everything after the first character. "*3" gives index 3, while "*" (empty
            // rest) and "*abc" fail and return None.
            if(int.TryParse(path.Substring(1),out index))
            {
                return Embedded(path, index);
            }

            return None;
        }

        public static AssimpTexturePath Embedded(string originalTexturePath, int index)
        {
            return new AssimpTexturePath
            {
                OriginalTexturePath = originalTexturePath,
                EmbeddedTextureIndex = index,
                Type = AssimpTexturePathPath.Embedded
            };
        }

        public static AssimpTexturePath External(string originalTexturePath, FilePath filePath)
        {
            return new AssimpTexturePath
            {
                OriginalTexturePath = originalTexturePath,
                ExternalFilePath = filePath,
                Type = AssimpTexturePathPath.ExternalFile
            };
        }

        /// <summary>
        /// A single shared instance for paths that are missing or can't be parsed. Its path and
        /// index properties keep their default values.
        /// </summary>
        public static readonly AssimpTexturePath None = new AssimpTexturePath
        {
            Type = AssimpTexturePathPath.None
        };

        public string OriginalTexturePath { get; private set; }
        public int EmbeddedTextureIndex { get; private set; }
        public FilePath ExternalFilePath { get; private set; }
        public AssimpTexturePathPath Type { get; private set; }

        public bool IsEmbedded { get { return Type == AssimpTexturePathPath.Embedded; } }
        public bool IsExternal { get { return Type == AssimpTexturePathPath.ExternalFile; } }

        private AssimpTexturePath()
        { }


        /// <summary>
        /// Type values not listed, as well as None itself, fall through to the plain text "None".
        /// </summary>
        public override string ToString()
        {
            switch(Type)
            {
                case AssimpTexturePathPath.Embedded:
                    return string.Format("Embedded with index {0}, OriginalPath {1}", EmbeddedTextureIndex, OriginalTexturePath);
                case AssimpTexturePathPath.ExternalFile:
                    return string.Format("External from \"{0}\", OriginalPath {1}", ExternalFilePath, OriginalTexturePath);
                case AssimpTexturePathPath.None:
                default:
                    return "None";
            }
        }
    }

    static class AssimpTexturePathExtensions
    {
        /// <summary>
        /// Lets callers test a reference that may be null without a separate null check.
        /// </summary>
        public static bool IsNullOrNone(this AssimpTexturePath path)
        {
            return path == null || path.Type == AssimpTexturePathPath.None;
        }

        public static bool IsNotNullOrNone(this AssimpTexturePath path)
        {
            return !path.IsNullOrNone();
        }
    }
}
