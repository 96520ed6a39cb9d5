/*
 * Extensions that read the value of a property instance. Each one branches on whether that value
 * is a shared value taken from a definition's list or a plain value, which the instance's
 * PropertyType handles.
 */
namespace Connecter.Model.BusinessObjects
{
    public static class ICustomPropertyInstanceExtensions
    {
        #region Public Methods

        public static bool IsValueEqualTo(this ICustomPropertyInstance instance, object value)
        {
            // Shared values are compared by reference, so a different object with the same content
            // is unequal. Plain values use the property type's own equality.
            if (instance.Value is ISharedCustomPropertyValue)
            {
                return ReferenceEquals(instance.Value, value);
            }
            else
            {
                return instance.PropertyType.AreValuesEqual(instance.Value, value);
            }
        }

        public static string GetValueAsString(this ICustomPropertyInstance instance)
        {
            if (instance.Value is ISharedCustomPropertyValue)
            {
                // A shared value is rendered through its own ToString, not through the property
                // type.
                return instance.Value.ToString();
            }
            else
            {
                return instance.PropertyType.GetValueAsString(instance.Value);
            }
        }

        public static string GetValueAsDisplayString(this ICustomPropertyInstance instance)
        {
            if (instance.Value is ISharedCustomPropertyValue)
            {
                return ((ISharedCustomPropertyValue)instance.Value).GetValueAsDisplayString();
            }
            else
            {
                return instance.PropertyType.GetValueAsDisplayString(instance.Value);
            }
        }
            
        /// <summary>
        /// Works like the overload above but on a supplied value, so a candidate value is displayed
        /// the same way the instance would show it.
        /// </summary>
        public static string GetValueAsDisplayString(this ICustomPropertyInstance instance, object value)
        {
            if (value is ISharedCustomPropertyValue)
            {
                return ((ISharedCustomPropertyValue)value).GetValueAsDisplayString();
            }
            else
            {
                return instance.PropertyType.GetValueAsDisplayString(value);
            }
        }

        public static string SerializerValueToString(this ICustomPropertyInstance instance)
        {
            // Unlike ValueAsString on definitions, this passes Value to the serializer with no
            // null check and no shared-value branch.
            return CustomPropertyTypeExtensions.SerializeValueToString(instance.PropertyType, instance.Value);
        }

        #endregion Public Methods
    }
}
