namespace Connecter
{
    /// <summary>
    /// A type containing this attribute is used to locate the assembly which holds
    /// all view controls in the application
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class ViewsAssemblyAttribute : System.Attribute
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewsAssemblyAttribute"/> class
        /// </summary>
        public ViewsAssemblyAttribute()
        {
        }

        #endregion //Constructors
    }
}
