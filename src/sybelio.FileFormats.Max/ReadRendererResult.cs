/*
 * Carries the renderer found in a scene and its version, which is null when it cannot be parsed.
 * NotFound is one shared instance with MaxRenderer.None, so its HasRenderer is false.
 */
using System;

namespace Sybelio.FileFormats.Max
{
    public class ReadRendererResult
    {
        public static readonly ReadRendererResult NotFound = new ReadRendererResult(MaxRenderer.None, null);
        public static ReadRendererResult Successful(MaxRenderer renderer, Version version) { return new ReadRendererResult(renderer, version); }

        public bool HasRenderer { get { return Renderer != MaxRenderer.None; } }

        public Version Version { get; private set; }

        public MaxRenderer Renderer { get; private set; }

        private ReadRendererResult(MaxRenderer renderer, Version version)
        {
            Renderer = renderer;
            Version = version;
        }
    }
}
