namespace Connecter.ViewModels
{
    /// <summary>
    /// Describes the mode for a <see cref="ItemDescriptionViewModel"/>.
    /// </summary>
    public enum ItemDescriptionMode
    {
        /// <summary>
        /// New description item must be added.
        /// </summary>
        Add,

        /// <summary>
        /// An existing description item should edited.
        /// </summary>
        Edit,

        /// <summary>
        /// The description should simply be displayed.
        /// </summary>
        Display,
    }
}
