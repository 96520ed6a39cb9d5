/*
 * Delegate signature for the pattern builder's PatternChanged event.
 */
namespace Connecter.Tools
{
  public delegate void MatchPatternChangedEventHandler(object sender, MatchPatternChangedEventArgs args);
}
