/*
 * Contract for a camera mode that exposes a display name and an active flag.
 */
using System.Windows.Media.Media3D;

namespace Connecter.Components.ModelsVisualizer
{
    public interface ICameraMode
    {
        string DisplayName { get; }

        bool IsActive { get; }
    }
}
