namespace Connecter
{
    /// <summary>
    /// Determines if the param can be modified or not
    /// </summary>
    public enum ParamUIMode
    {
        /// <summary>
        /// The param can be modified
        /// </summary>
        Update,
        /// <summary>
        /// The param is display only and can NOT be modified
        /// </summary>
        DisplayOnly,
        /// <summary>
        /// The name the parameter accessors and services use for DisplayOnly
        /// </summary>
        ReadOnly = DisplayOnly
    }
}
