/*
 * Builds exclude patterns of type T; SetMatchPatternBuilder links it to a match builder.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public interface IExcludePatternBuilder<T> : IMatchPatternBuilder<T>, IMatchPatternBuilder where T : class
    {
        void SetMatchPatternBuilder(IMatchPatternBuilder<T> builder);
    }
}
