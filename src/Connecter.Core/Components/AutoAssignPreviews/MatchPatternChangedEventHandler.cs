/*
 * Signature for PatternChanged handlers on match pattern builders.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public delegate void MatchPatternChangedEventHandler(object sender, MatchPatternChangedEventArgs args);
}
