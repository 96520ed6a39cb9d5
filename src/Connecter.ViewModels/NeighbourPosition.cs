namespace Connecter.ViewModels
{
    /// <summary>
    /// Specifies the position of the neightbour relative to an item.
    /// </summary>
    public enum NeighbourPosition
    {
        /// <summary>
        /// Indicates that the neighbour comes before the item it is neighboring.
        /// </summary>
        Before,

        /// <summary>
        /// Indicates that the neightbour comes after the item it is neightboring.
        /// </summary>
        After,
    }
}
