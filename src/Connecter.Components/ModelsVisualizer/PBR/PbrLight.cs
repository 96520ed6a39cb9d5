/*
 * A PBR light that adds a scalar intensity, uploaded as lightIntensities.
 */
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    public class PbrLight : GLPbrLight
    {
        public float Intensity
        {
            get;
            set;
        }
    }
}
