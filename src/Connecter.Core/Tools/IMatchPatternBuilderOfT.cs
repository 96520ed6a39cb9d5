namespace Connecter.Tools
{
  /// <summary>
  /// Represents class for match pattern of specific type building.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public interface IMatchPatternBuilder<T> : IMatchPatternBuilder where T : class
  {
    #region Properties

    /// <summary>
    /// Created pattern.
    /// Null, if builder state is not valid.
    /// </summary>
    T Pattern
    { get; }

    #endregion
  }
}
