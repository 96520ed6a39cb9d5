using System.Linq;
using System.Text;

namespace sybelio.api.Rest.Utility {
    /// <summary>
    /// Class that wraps custom encoding techniques.
    /// </summary>
    public static class WebRequestParameterEncoder {
        /// <summary>
        /// Encodes a web request parameter according to RFC 3986 Rules.
        /// !IMPORTANT! Reserved characters are excluded from this set of rules.
        /// </summary>
        public static string UrlEncode( this string value ) {
            // NEVER touch this code!
            // It works such as it should.
            StringBuilder nStringBuilder = new StringBuilder();
            // Works on UTF-8 bytes, so "é" becomes %C3%A9. Space becomes +, ASCII letters and
            // digits stay, and everything else, even - . _ ~, becomes %XX. A null value throws.
            foreach( byte b in Encoding.UTF8.GetBytes( value ) ) {
                if( b == ' ' ) {
                    nStringBuilder.Append( '+' );
                }
                else if( ( b >= '0' && b <= '9' ) || ( b >= 'A' && b <= 'Z' ) || ( b >= 'a' && b <= 'z' ) ) {
                    nStringBuilder.Append( (char)b );
                }
                else {
                    nStringBuilder.Append( "%" + b.ToString( "X2" ) );
                }
            }

            return nStringBuilder.ToString();
        }
    }
}
