/*
 * Selects normal or reverse disposal order. Normal is 0, so it is the default value.
 */
namespace Connecter
{
    public enum ObjectHolderDisposeSequenceMode
    {
        Normal,
        Reverse
    }
}
