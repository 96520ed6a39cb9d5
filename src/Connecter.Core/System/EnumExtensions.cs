using System.ComponentModel;
using System.Reflection;

namespace System
{
    /// <summary>
    /// Display text of enum values: the text of the value's [Description] attribute, or the value's
    /// name where it has none (written from the enum combo box, radio buttons and preview-match
    /// settings that show it).
    /// </summary>
    public static class EnumExtensions
    {
        public static string Description(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
