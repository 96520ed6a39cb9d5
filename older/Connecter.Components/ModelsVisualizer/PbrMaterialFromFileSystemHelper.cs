/*
 * Matches image files to PBR texture slots by name. A file fits a slot when its name contains one
 * of the slot's keywords and its extension is JPG, JPEG, PNG or BMP.
 */
using Connecter.IO;
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;
using System;
using System.IO;
using System.Linq;

namespace Connecter.Model.ModelsVisualizer
{
    class PbrMaterialFromFileSystemHelper
    {
        /// <summary>
        /// The keyword test is a substring match on the whole name. For BaseColor,
        /// "wood_basecolor.png" passes and "wood_basecolor.tga" fails on its extension. Short
        /// keywords such as "ao" match any name that contains those letters.
        /// </summary>
        public static bool CanUseFileForMap(GLPbrTextureSlotType slotType, string fileName)
        {
            var names = GetAssosiatedNamesWithMapType(slotType);
            return
                names.Any(n => StringUtil.Contains(fileName, n, true))
                && SupportsImageExtension(Path.GetExtension(fileName));
        }

        /// <summary>
        /// Some keywords repeat between slots: "albedo" and "mask" fit both Diffuse and BaseColor,
        /// and "displacement" fits both Displacement and Height. So one file can qualify for
        /// several slots.
        /// </summary>
        public static string[] GetAssosiatedNamesWithMapType(GLPbrTextureSlotType slotType)
        {
            switch (slotType)
            {
                case GLPbrTextureSlotType.Diffuse:
                    return new[] { "diffuse", "albedo", "mask" };
                case GLPbrTextureSlotType.BaseColor:
                    return new[] { "basecolor", "albedo", "mask", "base_color" };
                case GLPbrTextureSlotType.Specular:
                    return new[] { "specular" };
                case GLPbrTextureSlotType.Normal:
                    return new[] { "normal" };
                case GLPbrTextureSlotType.Bump:
                    return new[] { "bump" };
                case GLPbrTextureSlotType.Displacement:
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
                default:
                    // Slots not listed get an empty array, so CanUseFileForMap returns false for
                    // them.
                    return new string[0];
            }
        }

        /// <summary>
        /// Gets the extension with its dot, as Path.GetExtension returns it; a file with no
        /// extension gives an empty string.
        /// </summary>
        static bool SupportsImageExtension(string extension)
        {
            return extension.IsJPG() || extension.IsJPEG() || extension.IsPNG() || extension.IsBMP();
        }
    }
}
