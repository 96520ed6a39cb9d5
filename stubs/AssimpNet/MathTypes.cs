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

        public Vector3D(float value) : this(value, value, value) { }

        public float Length() { return (float)Math.Sqrt(LengthSquared()); }

        public float LengthSquared() { return X * X + Y * Y + Z * Z; }

        /// <summary>
        /// A zero vector is left as it is.
        /// </summary>
        public void Normalize()
        {
            var length = Length();
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator -(Vector3D a) { return new Vector3D(-a.X, -a.Y, -a.Z); }
        public static Vector3D operator *(Vector3D a, float s) { return new Vector3D(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3D operator *(float s, Vector3D a) { return a * s; }
        public static Vector3D operator /(Vector3D a, float s) { return new Vector3D(a.X / s, a.Y / s, a.Z / s); }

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

        public static Matrix4x4 Identity
        {
            get { return new Matrix4x4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); }
        }

        public Matrix4x4(float a1, float a2, float a3, float a4, float b1, float b2, float b3, float b4,
            float c1, float c2, float c3, float c4, float d1, float d2, float d3, float d4)
        {
            A1 = a1; A2 = a2; A3 = a3; A4 = a4;
            B1 = b1; B2 = b2; B3 = b3; B4 = b4;
            C1 = c1; C2 = c2; C3 = c3; C4 = c4;
            D1 = d1; D2 = d2; D3 = d3; D4 = d4;
        }

        public bool IsIdentity
        {
            get { return Equals(Identity); }
        }

        public void Transpose()
        {
            this = new Matrix4x4(A1, B1, C1, D1, A2, B2, C2, D2, A3, B3, C3, D3, A4, B4, C4, D4);
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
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
