namespace Connecter
{
    /// <summary>
    /// Modes in which services can logs.
    /// Verbose mode is only useful when you need to debug services.
    /// </summary>
    public enum ServiceMode
    {
        /// <summary>
        /// Normal logging, or Verbose for debugging services.
        /// </summary>
        Normal,
        Verbose
    }
}
