/*
 * Names the three coordinate axes, numbered 0 to 2 in order.
 */
namespace OpenTK
{
    public enum Axis
    {
        X=0,
        Y=1,
        Z=2,
    }
}
