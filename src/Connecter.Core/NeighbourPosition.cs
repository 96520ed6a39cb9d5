/*
 * Places something before or after a neighbour. Before is 0, so it is the default value.
 */
namespace Connecter
{
    public enum NeighbourPosition
    {
        Before,
        After        
    }
}
