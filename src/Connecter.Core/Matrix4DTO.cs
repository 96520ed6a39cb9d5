/*
 * Plain data holder for a 4x4 matrix, stored as four row vectors.
 */
namespace Connecter
{
    public class Matrix4DTO
    {
        public Vector4DTO Row0 { get; set; }

        public Vector4DTO Row1 { get; set; }

        public Vector4DTO Row2 { get; set; }

        public Vector4DTO Row3 { get; set; }

        /// <summary>
        /// Leaves all four rows null until they are set.
        /// </summary>
        public Matrix4DTO()
        { }

        public Matrix4DTO(Vector4DTO row0, Vector4DTO row1, Vector4DTO row2, Vector4DTO row3)
        {
            this.Row0 = row0;
            this.Row1 = row1;
            this.Row2 = row2;
            this.Row3 = row3;
        }
    }
}
