namespace Connecter
{
    /// <summary>
    ///     The registry root node. Use to set which registry root to read from if not within the
    ///     current user.
    /// </summary>
    public enum RegistryRoot
    {
        /// <summary>
        ///     The current user "HKEY_CURRENT_USER"
        /// </summary>
        CurrentUser = 0,

        /// <summary>
        ///     The local machine "HKEY_LOCAL_MACHINE"
        /// </summary>
        LocalMachine = 1,

        /// <summary>
        ///     The local machine software "HKLM\SOFTWARE\"
        /// </summary>
        LocalMachineSoftware = 2
    }
}
