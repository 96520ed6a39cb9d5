/*
 * Gives each CustomPropertyType its value rules: which runtime type is valid, how two values
 * compare, the default, and three string forms for storage, plain text and display. Serialize and
 * Deserialize form a pair: doubles use invariant culture and dates a fixed pattern, so stored text
 * reads back the same under any culture. Further extensions find a shared value by ID or Guid, and
 * forward a shared value's comparison, display and serialization to its type's rules.
 */
using System;
using System.Globalization;

namespace Connecter.Model.BusinessObjects
{
    public static class CustomPropertyTypeExtensions
    {
        /// <summary>
        /// Seven fractional digits keep the full tick precision of DateTime. No zone or offset is
        /// written, so parsing back yields an Unspecified Kind.
        /// </summary>
        private const string SerializedDateFormat = "yyyy-MM-ddTHH:mm:ss.fffffff";

        /// <summary>
        /// Checks only the runtime type, and a null value is never valid because "is" fails on
        /// null. For Double, a boxed int 5 fails while 5.0 passes.
        /// </summary>
        public static bool IsValueValid(this CustomPropertyType type, object value)
        {
            switch (type)
            {
                case CustomPropertyType.ShortText:
                case CustomPropertyType.LongText:
                return value is string;
                case CustomPropertyType.Boolean:
                return value is bool;
                case CustomPropertyType.Double:
                return value is double;
                case CustomPropertyType.Date:
                return value is DateTime;
                default:
                return false;
            }
        }
        
        /// <summary>
        /// For Boolean, Double and Date each value is unboxed directly, so it must already have
        /// that exact type; a boxed int for Double throws InvalidCastException. For text types,
        /// "as" turns a non-string into null.
        /// </summary>
        public static bool AreValuesEqual(this CustomPropertyType type, object value1, object value2)
        {
            switch (type)
            {
                case CustomPropertyType.ShortText:
                case CustomPropertyType.LongText:
                string s1 = value1 as string;
                string s2 = value2 as string;
                return string.Equals(s1, s2); // compare actual string values, not just references
                case CustomPropertyType.Boolean:
                bool b1 = (bool)value1;
                bool b2 = (bool)value2;
                return b1 == b2;
                case CustomPropertyType.Double:
                double d1 = (double) value1;
                double d2 = (double) value2;
                // Exact equality, so NaN never equals itself and 0.1 + 0.2 does not equal 0.3.
                return d1 == d2;
                case CustomPropertyType.Date:
                DateTime dt1 = (DateTime)value1;
                DateTime dt2 = (DateTime)value2;
                // DateTime equality compares ticks only, so Kind plays no part.
                return dt1 == dt2;
                default:
                return false;
            }
        }

        /// <summary>
        /// The Date default is DateTime.Now at the moment of the call, so two calls return
        /// different values.
        /// </summary>
        public static object GetDefaultValue(this CustomPropertyType type)
        {
            switch (type)
            {
                case CustomPropertyType.ShortText:
                case CustomPropertyType.LongText:
                return string.Empty;
                case CustomPropertyType.Boolean:
                return false;
                case CustomPropertyType.Double:
                return 0d;
                case CustomPropertyType.Date:
                return DateTime.Now;
                default:
                return null;
            }
        }
        
        /// <summary>
        /// Null returns an empty string before any cast. Date goes through ToDateString, not the
        /// SerializedDateFormat pattern.
        /// </summary>
        public static string GetValueAsString(this CustomPropertyType type, object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            switch (type)
            {
                case CustomPropertyType.Double:
                    return ((double)value).ToInvariantCultureString();
                case CustomPropertyType.Date:
                    return ((DateTime)value).ToDateString();
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Differs from GetValueAsString only for Date, which is formatted with ToConnecterDate.
        /// </summary>
        public static string GetValueAsDisplayString(this CustomPropertyType type, object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            switch (type)
            {
                case CustomPropertyType.Double:
                return ((double)value).ToInvariantCultureString();
                case CustomPropertyType.Date:
                return ((DateTime)value).ToConnecterDate();
                default:
                return value.ToString();
            }
        }

        /// <summary>
        /// Unlike the two getters above, null stays null here instead of becoming empty. Booleans
        /// become "True" or "False", which bool.Parse reads back.
        /// </summary>
        public static string SerializeValueToString(this CustomPropertyType type, object value)
        {
            if (value == null) return null;
            
            switch (type)
            {
                case CustomPropertyType.Double:
                return ((double)value).ToInvariantCultureString();
                case CustomPropertyType.Date:
                // Dates are written in one fixed invariant form with the time of day, so they read
                // back the same under any culture.
                return ((DateTime)value).ToString(SerializedDateFormat, CultureInfo.InvariantCulture);
                default:
                return value.ToString();
            }
        }
        
        /// <summary>
        /// Reverses SerializeValueToString, with null giving null. Boolean and Double use Parse, so
        /// malformed text throws FormatException; "1.5" reads as 1.5 under every culture.
        /// </summary>
        public static object DeserializeValueFromString(this CustomPropertyType type, string value)
        {
            if (value == null) return null;

            switch (type)
            {
                case CustomPropertyType.ShortText:
                case CustomPropertyType.LongText:
                return value;
                case CustomPropertyType.Boolean:
                return bool.Parse(value);
                case CustomPropertyType.Double:
                return double.Parse(value, CultureInfo.InvariantCulture);
                case CustomPropertyType.Date:
                // Values stored before in the current culture's short date form still read that way.
                return DateTime.TryParseExact(value, SerializedDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                    ? date : DateTime.Parse(value);
                default:
                return null;
            }
        }
        
    }

    public static class ISharedCustomPropertyDefinitionExtensions
    {
        /// <summary>
        /// Linear scan that returns the first value with this ID, or null when none matches; a
        /// later duplicate ID is never returned.
        /// </summary>
        public static ISharedCustomPropertyValue GetValueByID(this ISharedCustomPropertyDefinition definition, long id)
        {
            foreach (var sharedValue in definition.Values)
            {
                if (sharedValue.ID == id)
                {
                    return sharedValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetValueByID, keyed on Guid instead.
        /// </summary>
        public static ISharedCustomPropertyValue GetValueByGuid(this ISharedCustomPropertyDefinition definition, Guid guid)
        {
            foreach (var sharedValue in definition.Values)
            {
                if (sharedValue.Guid == guid)
                {
                    return sharedValue;
                }
            }
            return null;
        }
    }

    public static class ISharedCustomPropetyValueExtensions
    {
        /// <summary>
        /// Compares by the definition's property type, so value must pass that type's casts in
        /// AreValuesEqual.
        /// </summary>
        public static bool IsValueEqualTo(this ISharedCustomPropertyValue sharedValue, object value)
        {
            return sharedValue.Definition.PropertyType.AreValuesEqual(sharedValue.Value, value);
        }

        public static string GetValueAsDisplayString(this ISharedCustomPropertyValue sharedValue)
        {
            return sharedValue.PropertyType.GetValueAsDisplayString(sharedValue.Value);
        }

        /// <summary>
        /// Forwards to SerializeValueToString, so a null value stays null.
        /// </summary>
        public static string SerializerValueToString(this ISharedCustomPropertyValue sharedValue)
        {
            return sharedValue.PropertyType.SerializeValueToString(sharedValue.Value);
        }
    }
}
