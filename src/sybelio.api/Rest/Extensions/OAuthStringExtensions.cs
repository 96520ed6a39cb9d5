using System;
using System.Collections.Generic;
using System.Text;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Extensions
{
    /// <summary>
    /// Text helpers of the OAuth 1 exchanges: reading "key=value&amp;key=value" replies and the
    /// percent encoding (RFC 3986) that signatures are built on.
    /// </summary>
    public static class OAuthStringExtensions
    {
        /// <summary>
        /// Splits a form-encoded text (an OAuth token reply or a query string, a leading '?' is
        /// skipped) into parameters in their order. Values stay encoded; callers decode them with
        /// OAuthPercentDecode where they need plain text. A pair without '=' gets an empty value.
        /// </summary>
        public static List<Parameter> ParseParameters(this string text)
        {
            var result = new List<Parameter>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            foreach (string pair in text.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }

                int separator = pair.IndexOf('=');
                if (separator < 0)
                {
                    result.Add(new Parameter(pair, string.Empty));
                }
                else
                {
                    result.Add(new Parameter(pair.Substring(0, separator), pair.Substring(separator + 1)));
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes %XX sequences (UTF-8) and, as form encoding does, '+' as a space. A null value
        /// gives null.
        /// </summary>
        public static string OAuthPercentDecode(this string value)
        {
            if (value == null)
            {
                return null;
            }

            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        /// <summary>
        /// Encodes as OAuth 1 signatures require: the UTF-8 bytes of everything but A-Z, a-z, 0-9,
        /// '-', '.', '_' and '~' become %XX with upper-case hex digits, a space becomes %20.
        /// </summary>
        public static string OAuthPercentEncode(this string value)
        {
            var builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') ||
                    b == '-' || b == '.' || b == '_' || b == '~')
                {
                    builder.Append((char)b);
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2"));
                }
            }

            return builder.ToString();
        }
    }
}
