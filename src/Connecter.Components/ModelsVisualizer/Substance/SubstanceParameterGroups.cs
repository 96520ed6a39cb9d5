/*
 * Parameter group names; through nameof, Channels is the string "Channels".
 */
namespace Connecter.Components.ModelsVisualizer.Substance
{
    internal static class SubstanceParameterGroups
    {
        public const string Channels = nameof(Channels);
    }
}
