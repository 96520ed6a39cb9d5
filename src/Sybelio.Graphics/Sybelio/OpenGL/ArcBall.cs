using System;
using OpenTK;
namespace Sybelio.OpenGL
{
    /// <summary>
    /// Maps two window positions onto a unit sphere and returns the rotation carrying one onto the
    /// other.
    /// </summary>
    public class ArcBall
    {
        private float mScaleX;  
        private float mScaleY;

        public void SetSize(float width, float height)
        {
            // The scale maps a pixel coordinate into -1..1; e.g. width 801 gives 1/400. SetSize
            // must be called before GetRotation.
            mScaleX = 1 / ((width - 1) * .5f);
            mScaleY = 1 / ((height - 1) * .5f);
        }

        // Calculate Arcball Rotation
        // Based On Current Mouse Position
        public Quaternion GetRotation(Vector3 start,  Vector3 end)
        {
           Vector3 v1 = MapToSphere(start);
            Vector3 v2 = MapToSphere(end);
            Vector3 proof = Vector3.Cross(v1, v2);
            // The axis is normalized before its length is tested, so parallel vectors give a zero
            // or invalid axis and fall through to the identity quaternion.
            proof.Normalize();
            // The drag angle is doubled; FromAxisAngle builds the quaternion from the axis and the angle.
            if (proof.Length > 0.0001) return Quaternion.FromAxisAngle(proof, (float)Math.Acos((double)Vector3.Dot(v1, v2)) * 2);
            return Quaternion.Identity;
           
        }

        // Calculate A Vector From
        // A 2D Position On An Imaginary Sphere
        Vector3 MapToSphere(Vector3 v)
        {
            Vector2 proof = new Vector2(v.X, v.Y);
            proof[0] = proof[0] * mScaleX - 1;
            // Y is flipped because window coordinates grow downward.
            proof[1] = 1 - proof[1] * mScaleY;
            float length = proof.LengthSquared;
            // A point outside the circle is pulled onto its rim with z = 0; inside, z is chosen so
            // that the vector has unit length.
            if (length > 1)
            {
                float norm = 1 / (float)Math.Sqrt(length);
                return new Vector3(proof[0] * norm, proof[1] * norm, 0);
            }
            else return new Vector3(proof[0], proof[1], (float)Math.Sqrt(1 - length));
        }

    }
}
