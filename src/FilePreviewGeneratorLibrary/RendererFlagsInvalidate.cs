using System;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// Flags to control the invalidation state of the renderer. 
    /// </summary>
    public enum RendererFlagsInvalidate
    {       
        /// <summary>
        /// Simply renders the presentation again.
        /// </summary>
        None = 0,

        /// <summary>
        /// Forces the renderer to rebuild the model, after rendering it again.
        /// </summary>
        RebuildModel = 1
    }
}
