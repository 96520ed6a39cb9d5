/*
 * Plain data holder for a 2D vector with double coordinates.
 */
namespace Connecter
{
    public class Vector2DTO
    {
        public double X { get; set; }

        public double Y { get; set; }

        public Vector2DTO()
        { }
    }
}
