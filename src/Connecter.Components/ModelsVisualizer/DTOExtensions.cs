using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Components
{
    /// <summary>
    /// Converts the OpenTK colours, vectors and matrices of the camera and light to the plain
    /// data holders their saved states keep, and back; and a colour to a vector.
    /// </summary>
    internal static class DTOExtensions
    {
        public static System.Windows.Media.Color ToSystemMediaColor(this Color4 color)
        {
            return System.Windows.Media.Color.FromArgb(ToByte(color.A), ToByte(color.R), ToByte(color.G), ToByte(color.B));
        }

        public static Vector3DTO ToDTO(this Vector3 vector)
        {
            return new Vector3DTO(vector.X, vector.Y, vector.Z);
        }

        public static Vector3 ToVector3(this Vector3DTO dto)
        {
            return new Vector3((float)dto.X, (float)dto.Y, (float)dto.Z);
        }

        public static Matrix4DTO ToDTO(this Matrix4 matrix)
        {
            return new Matrix4DTO(ToDTO(matrix.Row0), ToDTO(matrix.Row1), ToDTO(matrix.Row2), ToDTO(matrix.Row3));
        }

        public static Matrix4 ToMatrix4(this Matrix4DTO dto)
        {
            return new Matrix4(ToVector4(dto.Row0), ToVector4(dto.Row1), ToVector4(dto.Row2), ToVector4(dto.Row3));
        }

        public static Vector4 ToVector4(this Color4 color)
        {
            return new Vector4(color.R, color.G, color.B, color.A);
        }

        private static Vector4DTO ToDTO(Vector4 vector)
        {
            return new Vector4DTO(vector.X, vector.Y, vector.Z, vector.W);
        }

        private static Vector4 ToVector4(Vector4DTO dto)
        {
            return new Vector4((float)dto.X, (float)dto.Y, (float)dto.Z, (float)dto.W);
        }

        private static byte ToByte(float component)
        {
            return (byte)System.Math.Round(MathHelper.Clamp(component, 0f, 1f) * 255f);
        }
    }
}
