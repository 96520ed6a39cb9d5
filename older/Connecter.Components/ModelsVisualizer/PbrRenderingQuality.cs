/*
 * Lists quality levels numbered 0 to 3 in declared order, with Low as the default, zero.
 */
namespace Connecter.Model.ModelsVisualizer
{
    enum PbrRenderingQuality
    {
        Low,
        Mid,
        High,
        VeryHigh
    }
}
