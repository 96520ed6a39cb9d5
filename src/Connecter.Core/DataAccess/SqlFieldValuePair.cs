/*
 * Builds field-and-literal pairs for SQL text. The constructor is private, so each factory decides
 * how its value is formatted and whether it is quoted.
 */
using System;
using System.Globalization;

namespace Connecter.DataAccess
{
    public class SqlFieldValuePair
    {
        public readonly string Field;
        public readonly string Value;

        public static SqlFieldValuePair String(string field, string value)
        {
            // Single quotes are doubled and the value is wrapped in quotes, so O'Neil becomes
            // 'O''Neil'. A null value yields '' because the null-conditional result prints as
            // nothing.
            return new SqlFieldValuePair(field, $"'{value?.Replace("'", "''")}'");
        }

        public static SqlFieldValuePair Int(string field, int value)
        {
            return new SqlFieldValuePair(field, value.ToString());
        }

        public static SqlFieldValuePair Long(string field, long value)
        {
            return new SqlFieldValuePair(field, value.ToString());
        }

        public static SqlFieldValuePair Float(string field, float value)
        {
            // The invariant culture keeps '.' as the decimal separator on any locale, so 1.5 stays
            // "1.5" rather than "1,5".
            return new SqlFieldValuePair(field, value.ToString(CultureInfo.InvariantCulture));
        }

        public static SqlFieldValuePair Double(string field, double value)
        {
            return new SqlFieldValuePair(field, value.ToString(CultureInfo.InvariantCulture));
        }

        public static SqlFieldValuePair Date(string field, DateTime date)
        {
            return String(field, date.ToString("yyyy-MM-dd"));
        }

        public static SqlFieldValuePair DateTime(string field, DateTime date)
        {
            // Includes four fractional-second digits and the UTC offset, for example "2000-01-02
            // 03:04:05.0000+02:00", and is quoted through String.
            return String(field, date.ToString("yyyy-MM-dd HH:mm:ss.ffffzzz"));
        }

        public static SqlFieldValuePair Guid(string field, Guid guid)
        {
            return String(field, guid.ToString());
        }

        private SqlFieldValuePair(string field, string value)
        {
            Field = field;
            Value = value;
        }

        public override string ToString()
        {
            return $"{Field}={Value}";
        }
    }
}
