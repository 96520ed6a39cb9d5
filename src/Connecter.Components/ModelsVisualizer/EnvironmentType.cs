using System.ComponentModel;
using System.Xml.Serialization;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// BuildIn is the first member (0) and so the default value.
    /// </summary>
    internal enum EnvironmentType
    {
        /// <summary>
        /// Predefined built in environment that ships into the 
        /// initial product.
        /// </summary>
        [Description("Preset")]
        BuildIn,
        /// <summary>
        /// Custom user defined environment.
        /// </summary>
        [Description("Custom")]
        Custom
    }
}
