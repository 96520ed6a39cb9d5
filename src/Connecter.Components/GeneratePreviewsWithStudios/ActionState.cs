/*
 * Holds one saved preview generation action: its own Guid, the item's Guid and file path, the
 * studio's Guid and the settings it used.
 */
using Connecter.IO;
using System;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    class ActionState
    {
        public Guid ActionGuid { get; set; }
        public Guid ItemGuid { get; set; }
        public FilePath ItemFilePath { get; set; }
        public Guid StudioGuid { get; set; }
        public PreviewWithStudioGenerationSettings Settings { get; set; }
    }
}
