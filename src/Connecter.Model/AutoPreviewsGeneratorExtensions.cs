/*
 * Adds a case-insensitive check that a preview generator supports an extension.
 */
using Sybelio.FileFormats.Core;
using System;
using System.Linq;

namespace Connecter.Model
{
    static class AutoPreviewsGeneratorExtensions
    {
        public static bool CanGeneratePreviewsFor(this IAutoPreviewsGenerator generator, string ext)
        {
            // "PNG" matches "png" under any current culture.
            return generator.SupportedExtensions.Contains(ext, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
