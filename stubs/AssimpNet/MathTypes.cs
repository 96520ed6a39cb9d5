// Stand-in for AssimpNet: the vector, colour, quaternion and matrix value types.
using System;

namespace Assimp
{
    public struct Vector2D
    {
        public float X;
        public float Y;

        public Vector2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() { return $"{{X:{X} Y:{Y}}}"; }
    }

    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// A zero vector is left as it is.
        /// </summary>
        public static Vector3D operator *(Vector3D v, float scale)
        {
            return new Vector3D(v.X * scale, v.Y * scale, v.Z * scale);
        }

        public void Normalize()
        {
            var length = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        public override string ToString() { return $"{{X:{X} Y:{Y} Z:{Z}}}"; }
    }

    public struct Color3D
    {
        public float R;
        public float G;
        public float B;

        public Color3D(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    public struct Color4D
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color4D(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color4D(float r, float g, float b) : this(r, g, b, 1.0f) { }

        public override string ToString() { return $"{{R:{R} G:{G} B:{B} A:{A}}}"; }
    }

    /// <summary>
    /// W first, like the native aiQuaternion.
    /// </summary>
    public struct Quaternion
    {
        public float W;
        public float X;
        public float Y;
        public float Z;

        public Quaternion(float w, float x, float y, float z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// Row-major like the native aiMatrix4x4: A1..A4 is the first row, translation is in A4, B4, C4.
    /// </summary>
    public struct Matrix4x4
    {
        public float A1, A2, A3, A4;
        public float B1, B2, B3, B4;
        public float C1, C2, C3, C4;
        public float D1, D2, D3, D4;

        public Matrix4x4(float a1, float a2, float a3, float a4, float b1, float b2, float b3, float b4,
            float c1, float c2, float c3, float c4, float d1, float d2, float d3, float d4)
        {
            A1 = a1; A2 = a2; A3 = a3; A4 = a4;
            B1 = b1; B2 = b2; B3 = b3; B4 = b4;
            C1 = c1; C2 = c2; C3 = c3; C4 = c4;
            D1 = d1; D2 = d2; D3 = d3; D4 = d4;
        }

        /// <summary>
        /// A point transformed by this matrix (column-vector convention, w = 1).
        /// </summary>
        public static Vector3D operator *(Matrix4x4 m, Vector3D v)
        {
            return new Vector3D(
                m.A1 * v.X + m.A2 * v.Y + m.A3 * v.Z + m.A4,
                m.B1 * v.X + m.B2 * v.Y + m.B3 * v.Z + m.B4,
                m.C1 * v.X + m.C2 * v.Y + m.C3 * v.Z + m.C4);
        }
    }
}
