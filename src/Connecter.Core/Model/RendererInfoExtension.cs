namespace Connecter.Model
{
    /// <summary>
    /// helper extension methdos for RendererInfo
    /// </summary>
    public static class RendererInfoExtension
    {
        /// <summary>
        /// Checks if rendererInfo is <c>null</c> or <see cref="Renderers.None"/>
        /// </summary>
        public static bool IsNullOrNone(this RendererInfo rendererInfo)
        {
            // Uses equality rather than reference identity, so any RendererInfo with an empty name
            // counts as None.
            return rendererInfo == null || rendererInfo == Renderers.None;
        }

        /// <summary>
        /// Checks if rendererInfo is not <c>null</c> or <see cref="Renderers.None"/>
        /// </summary>
        public static bool IsNotNullOrNone(this RendererInfo rendererInfo)
        {
            return rendererInfo != null && rendererInfo != Renderers.None;
        }

        /// <summary>
        /// Checks if rendererInfo is <c>null</c> or <see cref="Renderers.Unknown"/>
        /// </summary>
        public static bool IsNullOrUnknown(this RendererInfo rendererInfo)
        {
            // True for any RendererInfo named "Unknown" with the same case, whatever its initials.
            return rendererInfo == null || rendererInfo == Renderers.Unknown;
        }

        /// <summary>
        /// Checks if rendererInfo is not <c>null</c> or <see cref="Renderers.Unknown"/>
        /// </summary>
        public static bool IsNotNullOrUnknown(this RendererInfo rendererInfo)
        {
            return rendererInfo != null && rendererInfo != Renderers.Unknown;
        }
    }
}
