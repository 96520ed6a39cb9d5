using Assimp;

namespace Connecter.Components
{
    /// <summary>
    /// Matrix helpers for Assimp's row-major matrices, and a check of OpenTK vectors.
    /// </summary>
    internal static class MathExtensions
    {
        /// <summary>
        /// The product a × b: a point is moved by b first, then by a (so a parent's transform
        /// times its child's gives the child's transform in the parent's space).
        /// </summary>
        public static Matrix4x4 MultiplyEx(this Matrix4x4 a, Matrix4x4 b)
        {
            return new Matrix4x4(
                a.A1 * b.A1 + a.A2 * b.B1 + a.A3 * b.C1 + a.A4 * b.D1,
                a.A1 * b.A2 + a.A2 * b.B2 + a.A3 * b.C2 + a.A4 * b.D2,
                a.A1 * b.A3 + a.A2 * b.B3 + a.A3 * b.C3 + a.A4 * b.D3,
                a.A1 * b.A4 + a.A2 * b.B4 + a.A3 * b.C4 + a.A4 * b.D4,
                a.B1 * b.A1 + a.B2 * b.B1 + a.B3 * b.C1 + a.B4 * b.D1,
                a.B1 * b.A2 + a.B2 * b.B2 + a.B3 * b.C2 + a.B4 * b.D2,
                a.B1 * b.A3 + a.B2 * b.B3 + a.B3 * b.C3 + a.B4 * b.D3,
                a.B1 * b.A4 + a.B2 * b.B4 + a.B3 * b.C4 + a.B4 * b.D4,
                a.C1 * b.A1 + a.C2 * b.B1 + a.C3 * b.C1 + a.C4 * b.D1,
                a.C1 * b.A2 + a.C2 * b.B2 + a.C3 * b.C2 + a.C4 * b.D2,
                a.C1 * b.A3 + a.C2 * b.B3 + a.C3 * b.C3 + a.C4 * b.D3,
                a.C1 * b.A4 + a.C2 * b.B4 + a.C3 * b.C4 + a.C4 * b.D4,
                a.D1 * b.A1 + a.D2 * b.B1 + a.D3 * b.C1 + a.D4 * b.D1,
                a.D1 * b.A2 + a.D2 * b.B2 + a.D3 * b.C2 + a.D4 * b.D2,
                a.D1 * b.A3 + a.D2 * b.B3 + a.D3 * b.C3 + a.D4 * b.D3,
                a.D1 * b.A4 + a.D2 * b.B4 + a.D3 * b.C4 + a.D4 * b.D4);
        }

        /// <summary>
        /// True when any component is NaN (e.g. a direction normalized from a zero vector).
        /// </summary>
        public static bool HasNaNComponents(this OpenTK.Vector3 vector)
        {
            return float.IsNaN(vector.X) || float.IsNaN(vector.Y) || float.IsNaN(vector.Z);
        }
    }
}
