/*
 * Handler signature for ParameterSetChanged events, carrying a ParameterSetChangedEventArgs.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public delegate void ParameterSetChangedEventHandler(object sender, ParameterSetChangedEventArgs e);
}
