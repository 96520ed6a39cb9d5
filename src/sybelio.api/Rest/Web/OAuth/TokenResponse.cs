using System.Collections.Generic;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web.OAuth
{
    /// <summary>
    /// Container for a response of authorization (of a token).
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// Public mutable field with no use in the shown code; it is not set by the constructor and
        /// stays null until something assigns it.
        /// </summary>
        public string signatureStr;
        
        /// <summary>
        /// Create instance of TokenResponse with a type of a token and the other additional parameters< BR/>
        /// sent to the server.
        /// </summary>
        /// <param name="token">Type of the token: (ReqestToken, AccessToken)</param>
        /// <param name="paras">Additional parameters</param>
        public TokenResponse(TokenBase token, IEnumerable<Parameter> paras)
        {
            // Token and parameters are stored as given, so a null argument leaves the matching
            // property null.
            Token = token;
            AdditionalParameters = paras;
        }
        /// <summary>
        /// Type of response token.(ReqestToken, AccessToken)
        /// </summary>
        public TokenBase Token { get; private set; }
        /// <summary>
        /// Additional parameter used for authorization.
        /// </summary>
        public IEnumerable<Parameter> AdditionalParameters { get; private set; }
    }
}
