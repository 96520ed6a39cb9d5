
namespace Connecter
{
    public static class UrlValidator
    {
        // Checks:

        public static bool StartsWithUrlProtocol(string value, int startIndex = 0)
        {
            return StartsWithUrlProtocol(ref value, startIndex);
        }

        /// <summary>
        /// Returns true only when a known prefix begins exactly at startIndex. An index at or past
        /// the end returns false.
        /// </summary>
        public static bool StartsWithUrlProtocol(
            ref string value,
            int startIndex = 0)
        {
            // Early triggering optimization.

            foreach (var protocolData in mProtocolDataList)
                if (protocolData.StartsWithAnyProtocol(ref value, startIndex))
                    return true;

            // This is also reached for an empty string or a startIndex at or past the end, because
            // each family checks the index before reading a character.
            return false;
        }

        public static bool ContainsHttpUrl(string value)
        {
            return ContainsHttpUrl(ref value);
        }

        public static bool ContainsHttpUrl(ref string value)
        {
            // Early triggering optimization.

            foreach (var protocolData in mProtocolDataList)
                if (protocolData.ContainsHttpUrl(ref value))
                    return true;

            return false;
        }

        public static bool IsValidHttpUrl(string value)
        {
            return IsValidHttpUrl(ref value);
        }

        public static bool IsValidHttpUrl(ref string value)
        {
            // Any whitespace rejects the value outright, so text that holds a URL plus other
            // words, or has padding around it, is not valid.
            if (StringUtil.ContainsWhiteSpace(value))
                return false;

            return StartsWithUrlProtocol(ref value);
        }

        // Extraction:

        public static bool TryGetFirstHttpUrl(string value, out string url)
        {
            return TryGetFirstHttpUrl(
                ref value,
                out url);
        }

        public static bool TryGetFirstHttpUrl(
            ref string value,
            out string url)
        {
            return TryGetFirstHttpUrl(
                ref value,
                startIndex: 0,
                url: out url);
        }
        
        public static bool TryGetFirstHttpUrl(
            string value,
            int startIndex,
            out string url)
        {
            return TryGetFirstHttpUrl(
                ref value,
                startIndex,
                out url);
        }

        /// <summary>
        /// Returns false with url null when no prefix family matches at startIndex.
        /// </summary>
        public static bool TryGetFirstHttpUrl(
            ref string value,
            int startIndex,
            out string url)
        {
            // Early triggering optimization.

            foreach (var protocolData in mProtocolDataList)
                if (protocolData.TryGetFirstHttpUrl(
                    ref value,
                    startIndex,
                    out url))
                    return true;

            url = null;
            return false;
        }

        /// <summary>
        /// StartLetter is the first character shared by all of Prefixes, and it acts as a cheap
        /// filter before any substring search.
        /// </summary>
        private class ProtocolFamilyData
        {
            public readonly char StartLetter;
            public readonly string[] Prefixes;

            public ProtocolFamilyData(char startLetter, string[] prefixes)
            {
                StartLetter = startLetter;
                Prefixes = prefixes;
            }

            public bool ContainsHttpUrl(ref string value)
            {
                foreach (var prefix in Prefixes)
                    if (value.IndexOf(prefix) > -1)
                        return true;

                return false;
            }

            /// <summary>
            /// The first-character test avoids a prefix search for most positions that cannot start
            /// a URL.
            /// </summary>
            public bool StartsWithAnyProtocol(
                ref string value,
                int startIndex)
            {
                // Prefer efficiency.

                if (startIndex < value.Length && value[startIndex] == StartLetter)
                {
                    // IndexOf scans from startIndex onward, but only a hit exactly at startIndex
                    // counts, and a later occurrence is ignored.
                    foreach (var prefix in Prefixes)
                        if (value.IndexOf(prefix, startIndex) == startIndex)
                            return true;
                }

                return false;
            }

            /// <summary>
            /// The character at startIndex must match StartLetter, but the prefix itself may be
            /// found further along, so the result can begin after startIndex.
            /// </summary>
            public bool TryGetFirstHttpUrl(
                ref string value,
                int startIndex,
                out string url)
            {
                if (startIndex < value.Length && StartLetter == value[startIndex])
                {
                    var urlStartIndex = -1;

                    foreach (var prefix in Prefixes)
                    {
                        var prefixIndex = value
                            .IndexOf(prefix, startIndex);

                        // Keeps the smallest index over all prefixes, so the URL that appears
                        // first wins whatever the prefix order. A value of -1 means none has been
                        // found yet.
                        if (prefixIndex > -1 && (urlStartIndex < 0 || prefixIndex < urlStartIndex))
                            urlStartIndex = prefixIndex;
                    }

                    if (urlStartIndex > -1)
                    {
                        var urlEndIndex = StringUtil
                            .IndexOfWhitespace(value, urlStartIndex);

                        // When no whitespace follows the prefix, the URL runs to the end of the
                        // text.
                        if (urlEndIndex < 0)
                            urlEndIndex = value.Length;

                        url = value.Substring(
                            urlStartIndex,
                            urlEndIndex - urlStartIndex);
                        return true;
                    }
                }

                url = null;
                return false;
            }
        }

        // Data:

        private static readonly ProtocolFamilyData[] mProtocolDataList =
            {
                new ProtocolFamilyData(
                    'h',
                    new[]
                    {
                        "http://",
                        "https://"
                    })
            };
    }
}
