namespace sybelio.api.Rest.Utility {
    /// <summary>
    /// Supports every possible kind of http header since its implemented as an key/value pair.
    /// </summary>
    public class WebRequestHeader {
        /// <summary>
        /// Stores the header name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Stores the header value.
        /// </summary>
        public string Value { get; set; }

        public WebRequestHeader() {
        }

        /// <summary>
        /// Value becomes empty, not null.
        /// </summary>
        public WebRequestHeader( string name )
            : this( name, string.Empty ) {
        }

        public WebRequestHeader( string name, string value ) {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gives the header line form, e.g. "Accept: text/plain"; neither part is escaped or
        /// checked for line breaks.
        /// </summary>
        public override string ToString() {
            return string.Format( "{0}: {1}", Name, Value );
        }
    }
}
