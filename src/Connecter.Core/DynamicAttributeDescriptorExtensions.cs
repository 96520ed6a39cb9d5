using System.Reflection;

namespace Connecter
{
    /// <summary>
    /// Reads the DynamicAttributeDescriptor placed on a property (written from its caller, the
    /// dynamic attributes factory of the views).
    /// </summary>
    public static class DynamicAttributeDescriptorExtensions
    {
        /// <summary>
        /// The descriptor on the property, or null when the property carries none.
        /// </summary>
        public static DynamicAttributeDescriptor GetDynamicAttributeDescriptor(this PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttribute<DynamicAttributeDescriptor>(true);
        }
    }
}
