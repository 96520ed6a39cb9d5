namespace Connecter
{
    /// <summary>
    /// The binary flags of a param
    /// </summary>
    public enum ParamFlags
    {
        /// <summary>
        /// The flags; Persistable is set when the param's value is saved.
        /// </summary>
        None = 0,
        Persistable = 1
    }
}
