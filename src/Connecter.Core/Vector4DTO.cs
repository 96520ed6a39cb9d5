/*
 * Plain data holder for a four-component double vector.
 */
namespace Connecter
{
    public class Vector4DTO
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double W { get; set; }

        /// <summary>
        /// Leaves all components at zero.
        /// </summary>
        public Vector4DTO()
        { }

        public Vector4DTO(double x, double y, double z, double w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }
    }
}
