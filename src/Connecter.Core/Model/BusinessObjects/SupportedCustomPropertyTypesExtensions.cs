/*
 * Lets SupportedSharedCustomPropertyType reuse the CustomPropertyType rules by casting the enum
 * straight across and forwarding each call. The cast keeps the numeric value, so it depends on
 * both enums giving the same number to the same kind. ValueAsString and CreateValueFromString go
 * to the serialize and deserialize pair.
 */
namespace Connecter.Model.BusinessObjects
{
    public static class SupportedCustomPropertyTypesExtensions
    {
        public static CustomPropertyType ToPropertyType(this SupportedSharedCustomPropertyType type)
        {
            return (CustomPropertyType)type;
        }

        public static object GetDefaultValue(this SupportedSharedCustomPropertyType type)
        {
            return ((CustomPropertyType)type).GetDefaultValue();
        }

        public static string ValueAsString(this SupportedSharedCustomPropertyType type, object value)
        {
            return ((CustomPropertyType)type).SerializeValueToString(value);
        }

        public static object CreateValueFromString(this SupportedSharedCustomPropertyType type, string value)
        {
            return ((CustomPropertyType)type).DeserializeValueFromString(value);
        }
        
        public static bool IsValueValid(this SupportedSharedCustomPropertyType type, object value)
        {
            return ((CustomPropertyType)type).IsValueValid(value);
        }
    }
}
