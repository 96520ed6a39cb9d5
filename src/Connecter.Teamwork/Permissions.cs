namespace Connecter.Teamwork
{
    /// <summary>
    /// Known permissions for access teamwork repository
    /// </summary>
    internal enum Permissions
    {
        /// <summary>
        /// No permissions (invalid user)
        /// </summary>
        None,

        /// <summary>
        /// Read permissions
        /// </summary>
        Read,

        /// <summary>
        /// Read - Write permissions (admin user)
        /// </summary>
        ReadWrite,

        /// <summary>
        /// Custom permissions
        /// </summary>
        Custom
    }
}
