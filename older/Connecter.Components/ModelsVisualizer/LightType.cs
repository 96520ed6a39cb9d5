/*
 * Lists the kinds of light, with Undefined as the default value, zero.
 */
using Connecter.Model;

namespace Connecter.Model.ModelsVisualizer
{
    enum LightType
    {
        Undefined,
        Directional,
        Point,
        Spot,
        Ambient,
        Area
    }
}
