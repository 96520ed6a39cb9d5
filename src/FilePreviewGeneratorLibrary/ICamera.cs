using OpenTK;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// Represents the virtual camera.
    /// </summary>
    public interface ICamera
    {
        /// <summary>
        /// Gets or sets the world space position.
        /// </summary>
        Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets the up direction.
        /// </summary>
        Vector3 Up { get; set; }

        /// <summary>
        /// Gets or sets the direction where the camera points to.
        /// </summary>
        Vector3 Direction { get; set; }

        /// <summary>
        /// Gets or sets the field of view in radians.
        /// </summary>
        float FieldOfview { get; set; }

        /// <summary>
        /// Gets or sets the camera's far plane.
        /// </summary>
        float ClipPlaneFar { get; set; }

        /// <summary>
        /// Gets or sets the camera's near plane.
        /// </summary>
        float ClipPlaneNear { get; set; }

        /// <summary>
        /// Gets the view matrix.
        /// </summary>
        Matrix4 ViewMatrix { get; }
    }
}
