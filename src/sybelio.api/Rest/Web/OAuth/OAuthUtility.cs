using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using sybelio.api.Extensions;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web.OAuth
{
    /// <summary>
    /// OAuth 1.0 signing (HMAC-SHA1, RFC 5849): builds the Authorization header value a request
    /// carries, from the consumer, the token and the request's url, method and parameters.
    /// </summary>
    public static class OAuthUtility
    {
        public const string SIGNATURE_METHOD = "HMAC-SHA1";
        public const string VERSION = "1.0";

        /// <summary>
        /// Header for a call made before any consumer or token is at hand (the login): signed with
        /// empty secrets.
        /// </summary>
        public static string GenerateAuthorizationHeader(string url, HttpMethodType type)
        {
            return GenerateAuthorizationHeader(null, url, type, null, null, null, new Parameter[0]);
        }

        /// <summary>
        /// realm, consumer, token and verifier may be null and are then left out. parameters are
        /// the request's own parameters as they go on the query string (they may be url-encoded);
        /// they are signed but not put into the header.
        /// </summary>
        public static string GenerateAuthorizationHeader(string realm,
                                                         string url,
                                                         HttpMethodType type,
                                                         Consumer consumer,
                                                         TokenBase token,
                                                         string verifier,
                                                         Parameter[] parameters)
        {
            var oauthParameters = new List<Parameter>();
            if (consumer != null)
            {
                oauthParameters.Add(new Parameter("oauth_consumer_key", consumer.ConsumerKey));
            }
            oauthParameters.Add(new Parameter("oauth_nonce", Guid.NewGuid().ToString("N")));
            oauthParameters.Add(new Parameter("oauth_signature_method", SIGNATURE_METHOD));
            oauthParameters.Add(new Parameter("oauth_timestamp", GenerateTimeStamp()));
            if (token != null && !string.IsNullOrEmpty(token.Token))
            {
                oauthParameters.Add(new Parameter("oauth_token", token.Token));
            }
            if (!string.IsNullOrEmpty(verifier))
            {
                oauthParameters.Add(new Parameter("oauth_verifier", verifier));
            }
            oauthParameters.Add(new Parameter("oauth_version", VERSION));

            // Request parameters are signed with their plain values, as the server reads them.
            var signed = oauthParameters.Concat((parameters ?? new Parameter[0])
                .Select(p => new Parameter(p.Key.OAuthPercentDecode(), p.Value.OAuthPercentDecode())));

            string signature = GenerateSignature(url,
                                                 type,
                                                 consumer != null ? consumer.ConsumerSecret : null,
                                                 token != null ? token.TokenSecret : null,
                                                 signed);
            oauthParameters.Add(new Parameter("oauth_signature", signature));

            var header = new StringBuilder("OAuth ");
            if (!string.IsNullOrEmpty(realm))
            {
                header.AppendFormat("realm=\"{0}\", ", realm.OAuthPercentEncode());
            }
            header.Append(string.Join(", ", oauthParameters.Select(
                p => string.Format("{0}=\"{1}\"", p.Key.OAuthPercentEncode(), p.Value.OAuthPercentEncode()))));

            return header.ToString();
        }

        /// <summary>
        /// HMAC-SHA1 of the signature base string, keyed with "consumerSecret&amp;tokenSecret",
        /// in base64. The parameters are plain (not encoded) values; those of the url's own query
        /// string are added.
        /// </summary>
        public static string GenerateSignature(string url,
                                               HttpMethodType type,
                                               string consumerSecret,
                                               string tokenSecret,
                                               IEnumerable<Parameter> parameters)
        {
            string baseString = GenerateSignatureBase(url, type, parameters);
            string key = consumerSecret.OAuthPercentEncode() + "&" + tokenSecret.OAuthPercentEncode();

            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
        }

        /// <summary>
        /// METHOD&amp;encoded normalized url&amp;encoded normalized parameters, where the
        /// parameters are encoded, sorted by name then value, and joined as name=value&amp;...
        /// </summary>
        public static string GenerateSignatureBase(string url, HttpMethodType type, IEnumerable<Parameter> parameters)
        {
            var uri = new Uri(url);
            var all = new List<Parameter>(parameters ?? new Parameter[0]);
            all.AddRange(uri.Query.ParseParameters()
                            .Select(p => new Parameter(p.Key.OAuthPercentDecode(), p.Value.OAuthPercentDecode())));

            string normalizedParameters = string.Join("&", all
                .Select(p => new { Key = p.Key.OAuthPercentEncode(), Value = p.Value.OAuthPercentEncode() })
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));

            return type.GetMethodString() + "&" +
                   NormalizeUrl(uri).OAuthPercentEncode() + "&" +
                   normalizedParameters.OAuthPercentEncode();
        }

        /// <summary>
        /// scheme://host[:port]/path in lower-case scheme and host, without the default port,
        /// query or fragment.
        /// </summary>
        public static string NormalizeUrl(Uri uri)
        {
            string normalized = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant();
            if (!uri.IsDefaultPort)
            {
                normalized += ":" + uri.Port.ToString(CultureInfo.InvariantCulture);
            }

            return normalized + uri.AbsolutePath;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static string GenerateTimeStamp()
        {
            var seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return seconds.ToString(CultureInfo.InvariantCulture);
        }
    }
}
