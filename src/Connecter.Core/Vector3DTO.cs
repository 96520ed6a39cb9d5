namespace Connecter
{
    /// <summary>
    /// Three-component data holder (a position or direction kept in a camera or light state); the
    /// empty constructor serves serializers.
    /// </summary>
    public class Vector3DTO
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public Vector3DTO()
        { }

        public Vector3DTO(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }
}
