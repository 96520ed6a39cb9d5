using System;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// Flags enum; further options must use separate bit values.
    /// </summary>
    [Flags]
    public enum GLTextureUploadOptions
    {
        None = 0,
        /// <summary>
        /// Flips the Image vertically before uploading to GL
        /// </summary>
        FlipY = 1
    }
}
