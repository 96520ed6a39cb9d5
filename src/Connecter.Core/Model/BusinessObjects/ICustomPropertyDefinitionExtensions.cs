/*
 * Extension helpers for property definitions. Shared-value definitions and shared values are
 * handled here; everything else is left to the definition's PropertyType, which supplies defaults,
 * string conversion and validation.
 */
namespace Connecter.Model.BusinessObjects
{
    using System.Linq;

    public static class ICustomPropertyDefinitionExtensions
    {
        #region Public Methods

        public static object GetDefaultValue(this ICustomPropertyDefinition definition)
        {
            // A shared definition's default is the first of its listed Values, or the element
            // default when that list is empty. Any other definition falls back to its property
            // type's default.
            if (definition is ISharedCustomPropertyDefinition)
            {
                var sharedDefinition = (ISharedCustomPropertyDefinition)definition;

                return sharedDefinition.Values.FirstOrDefault();
            }

            return definition.PropertyType.GetDefaultValue();
        }

        public static string ValueAsString(this ICustomPropertyDefinition definition, object value)
        {
            // Null maps straight to null without reaching the serializer, and
            // CreateValueFromString below does the same for the reverse direction.
            if (value == null)
            {
                return null;
            }

            return CustomPropertyTypeExtensions.SerializeValueToString(definition.PropertyType, value);
        }

        public static object CreateValueFromString(this ICustomPropertyDefinition definition, string value)
        {
            if (value == null)
            {
                return null;
            }

            return CustomPropertyTypeExtensions.DeserializeValueFromString(definition.PropertyType, value);
        }

        public static bool IsValueValid(this ICustomPropertyDefinition definition, object value)
        {
            // A shared value is accepted as valid without any check against the property type.
            if (value is ISharedCustomPropertyValue)
            {
                return true;
            }

            return definition.PropertyType.IsValueValid(value);
        }

        #endregion Public Methods
    }
}
