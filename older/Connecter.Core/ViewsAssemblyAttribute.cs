using System;

namespace Connecter
{
    /// <summary>
    /// Provides assembly-level information about the usage and type of view the assembly is containing.
    /// Can be used to differentiate different view model types in design-time when constructors are not specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class ViewsAssemblyAttribute : Attribute
    {
        /// <summary>
        /// This is a marker only; its presence on an assembly is the information.
        /// </summary>
        public ViewsAssemblyAttribute() : base() { }
    }
}
