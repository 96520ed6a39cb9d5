/*
 * Pattern builder that also accepts another builder of the same pattern type.
 */
namespace Connecter.Tools
{
  public interface IExcludePatternBuilder<T> : IMatchPatternBuilder<T>, IMatchPatternBuilder where T : class
  {
    void SetMatchPatternBuilder(IMatchPatternBuilder<T> builder);
  }
}
