/*
 * Names the three coordinate axes that RotateAroundAxis uses to pick a rotation matrix.
 */
namespace OpenTK
{
    public enum Axis
    {
        X,
        Y,
        Z
    }
}
