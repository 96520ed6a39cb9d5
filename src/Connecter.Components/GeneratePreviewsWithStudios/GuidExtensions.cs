// Written for the build: the Guid check ItemPreviewWithStudioGenerationManager calls and no part
// of this assembly holds.
using System;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal static class GuidExtensions
    {
        /// <summary>
        /// A Guid holds a value when it is not Guid.Empty (a Guid cannot be null).
        /// </summary>
        public static bool IsNotNullOrEmpty(this Guid guid)
        {
            return guid != Guid.Empty;
        }
    }
}
