namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Extension methods for <see cref="ItemPreviewsState"/>
    /// </summary>
    public static class ItemPreviewStateExtensions
    {
        /// <summary>
        /// Checks if the state is <see cref="ItemPreviewsState.NotLoaded"/>
        /// </summary>
        public static bool IsNotLoaded(this ItemPreviewsState state)
        {
            return state == ItemPreviewsState.NotLoaded;
        }

        /// <summary>
        /// Checks if the state is <see cref="ItemPreviewsState.CustomPreviewsLoaded"/>
        /// </summary>
        public static bool IsCustomPreviewsLoaded(this ItemPreviewsState state)
        {
            return state == ItemPreviewsState.CustomPreviewsLoaded;
        }

        /// <summary>
        /// Checks if the state is <see cref="ItemPreviewsState.NativePreviewLoaded"/>
        /// </summary>
        public static bool IsNativePreviewLoaded(this ItemPreviewsState state)
        {
            return state == ItemPreviewsState.NativePreviewLoaded;
        }

        /// <summary>
        /// Checks if the state is <see cref="ItemPreviewsState.FullyLoaded"/>
        /// </summary>
        public static bool IsFullyLoaded(this ItemPreviewsState state)
        {
            return state == ItemPreviewsState.FullyLoaded;
        }

        /// <summary>
        /// Checks if the state is not <see cref="ItemPreviewsState.FullyLoaded"/>
        /// </summary>
        public static bool IsNotFullyLoaded(this ItemPreviewsState state)
        {
            // Also true for NotAvailable, so do not use this on its own to decide whether to load
            // previews.
            return state != ItemPreviewsState.FullyLoaded;            
        }

        /// <summary>
        /// Checks if the state is <see cref="ItemPreviewsState.NotAvailable"/>
        /// </summary>
        public static bool IsNotAvaialble(this ItemPreviewsState state)
        {
            return state == ItemPreviewsState.NotAvailable;
        }

        /// <summary>
        /// Checks if the state requires a call to <c>LoadPreviews</c>
        /// </summary>
        public static bool RequiredLoadingOfPreviews(this ItemPreviewsState state)
        {
            // Every other state, including NotLoaded and the two partly loaded states, still needs
            // loading.
            if (state.IsNotAvaialble() || state.IsFullyLoaded())
                return false;

            return true;
        }
    }
}
