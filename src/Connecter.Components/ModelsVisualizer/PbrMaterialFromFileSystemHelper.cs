/*
 * Decides whether an image file can fill a PBR texture slot from its name and extension. Each slot
 * type maps to a set of keywords. A file fits when its name contains any of them, using Contains
 * with its true flag, and when its extension is JPG, JPEG, PNG or BMP.
 */
using System;
using System.Linq;
using Connecter.IO;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PbrMaterialFromFileSystemHelper
    {
        public static bool CanUseFileForMap(GLPbrTextureSlotType slotType, string fileName)
        {
            string[] names = GetAssosiatedNamesWithMapType(slotType);
            // For example, "rock_roughness.png" fits Roughness, while "rock_roughness.tga" fails
            // on its extension. GetExtension keeps the dot, so the extension checks receive
            // ".png".
            return names.Any(n => fileName.Contains(n, true)) && SupportsImageExtension(System.IO.Path.GetExtension(fileName));
        }

        /// <summary>
        /// The keyword tests are substring matches, so short keywords catch more than intended. For
        /// example, "ao" matches "cacao_normal.png", which then fits both AmbientOcclusion and
        /// Normal.
        /// </summary>
        public static string[] GetAssosiatedNamesWithMapType(GLPbrTextureSlotType slotType)
        {
            switch (slotType)
            {
                case GLPbrTextureSlotType.BaseColor:
                    return new[] { "diffuse", "albedo", "mask" };
                case GLPbrTextureSlotType.BaseColor:
                    return new[] { "basecolor", "albedo", "mask", "base_color" };
                case GLPbrTextureSlotType.Specular:
                    return new[] { "specular" };
                case GLPbrTextureSlotType.Normal:
                    return new[] { "normal" };
                case GLPbrTextureSlotType.Bump:
                    return new[] { "bump" };
                case GLPbrTextureSlotType.Height:
                    return new[] { "displacement" };
                case GLPbrTextureSlotType.Height:
                    return new[] { "height", "displacement" };
                case GLPbrTextureSlotType.Opacity:
                    return new[] { "opacity" };
                case GLPbrTextureSlotType.Glossiness:
                    return new[] { "glossiness", "gloss" };
                case GLPbrTextureSlotType.Roughness:
                    return new[] { "roughness" };
                case GLPbrTextureSlotType.Metallic:
                    return new[] { "metallic", "metalness" };
                case GLPbrTextureSlotType.AmbientOcclusion:
                    return new[] { "ambientocclusion", "ambient", "ao", "ambient_occlusion" };
                // Default and Unknown both return an empty set; Any over an empty set is false, so
                // such slots never accept a file.
                default:
                case GLPbrTextureSlotType.Unknown:
                    return new string[] { };
            }
        }

        private static bool SupportsImageExtension(string extension)
        {
            return extension.IsJPG() ||
                   extension.IsJPEG() ||
                   extension.IsPNG() ||
                   extension.IsBMP();
        }
    }
}
