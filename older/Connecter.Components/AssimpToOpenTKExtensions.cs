/*
 * Converts Assimp matrices, vectors and colors into their OpenTK counterparts, and turns an OpenTK
 * vector back into an Assimp one. Each conversion copies components one to one, with no scaling or
 * reordering.
 */
using Assimp;
using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Model
{
    internal static class AssimpToOpenTKExtensions
    {
        public static OpenTK.Matrix4 ToOpenTKMatrix(this Assimp.Matrix4x4 mat)
        {
            // Each Assimp element goes to the same row and column slot, so A1..A4 become M11..M14
            // and D1..D4 become M41..M44. No transpose is applied.
            return new OpenTK.Matrix4
                {
                    M11 = mat.A1,
                    M12 = mat.A2,
                    M13 = mat.A3,
                    M14 = mat.A4,
                    
                    M21 = mat.B1,
                    M22 = mat.B2,
                    M23 = mat.B3,
                    M24 = mat.B4,

                    M31 = mat.C1,
                    M32 = mat.C2,
                    M33 = mat.C3,
                    M34 = mat.C4,

                    M41 = mat.D1,
                    M42 = mat.D2,
                    M43 = mat.D3,
                    M44 = mat.D4
                };
        }

        public static OpenTK.Vector3 ToOpenTKVector(this Assimp.Vector3D vec)
        {
            return new OpenTK.Vector3(vec.X, vec.Y, vec.Z);
        }

        public static OpenTK.Graphics.Color4 ToOpenTKColor(this Assimp.Color4D color)
        {
            return new OpenTK.Graphics.Color4(color.R, color.G, color.B, color.A);
        }

        public static Assimp.Vector3D ToAssimpVector(this Vector3 vec)
        {
            return new Assimp.Vector3D(vec.X, vec.Y, vec.Z);
        }
     
    }
}
