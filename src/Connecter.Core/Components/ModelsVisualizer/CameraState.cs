/*
 * Holds a camera's up vector, view direction and position, which are set only by the constructor.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class CameraState
    {
        public Vector3DTO Up { get; private set; }
        public Vector3DTO Direction { get; private set; }
        public Vector3DTO Position { get; private set; }

        public CameraState(Vector3DTO up, Vector3DTO direction, Vector3DTO position)
        {
            Up = up;
            Position = position;
            Direction = direction;
        }
    }
}
