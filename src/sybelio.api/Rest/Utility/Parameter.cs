namespace sybelio.api.Rest.Utility {
    /// <summary>
    /// Supports every possible kind of http parameter since its implemented as an key/value pair.
    /// </summary>
    public class Parameter {
        /// <summary>
        /// Creates a new parameter instance with the given key and value.
        /// </summary>
        /// <param name="key">Stores the params key.</param>
        /// <param name="value">Stores the params value.</param>
        /// <returns>Returns the newly created parameter instance.</returns>
        public static Parameter Create( string key, string value ) {
            // Stores value as given, without escaping.
            return new Parameter( key, value );
        }

        /// <summary>
        /// Creates a new parameter instance with the given key and runs an url encode method on the passed in value.
        /// </summary>
        /// <param name="key">Stores the params key.</param>
        /// <param name="value">Stores a value.</param>
        /// <returns>Returns the newly created parameter instance.</returns>
        public static Parameter CreateAndEncodeValue( string key, string value ) {
            // Encodes value once, e.g. "a b&c" becomes "a+b%26c"; encoding an already encoded
            // value again turns each % into %25. A null value throws.
            return new Parameter( key, value.UrlEncode() );
        }

        /// <summary>
        /// Stores the parameters key.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Stores the parameters value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Key and Value stay null; adding such a parameter to a ParameterCollection throws, since
        /// a dictionary key can't be null.
        /// </summary>
        public Parameter() {
        }

        public Parameter( string key, string value ) {
            Key = key;
            Value = value;
        }
    }
}
