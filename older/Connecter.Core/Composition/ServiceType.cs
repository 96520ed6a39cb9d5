namespace Connecter.Composition
{
	/// <summary>
	/// Indicate what environment the service is meant to be used in
	/// The component creation will be skipped if the environment and ServiceType don't match
	/// </summary>
	public enum ServiceType
    {
        /// <summary>
        /// A component is skipped when its ServiceType does not match the environment. Both matches
        /// either.
        /// </summary>
        Runtime,
        DesignTime,
        Both
    }
}
