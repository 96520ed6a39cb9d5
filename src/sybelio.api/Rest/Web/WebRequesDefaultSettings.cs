namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Values every new HttpWebRequestBase starts from; a request may change its own copy.
    /// </summary>
    public static class WebRequesDefaultSettings
    {
        /// <summary>
        /// Attempts per request (the first one included) for failures that may pass, such as a
        /// timeout or a dropped connection.
        /// </summary>
        public static int DefaultRetriesCount { get; set; } = 3;

        /// <summary>
        /// Milliseconds, as HttpWebRequest.Timeout takes them (100 seconds, its own default).
        /// </summary>
        public static int DefaultTimeoutCount { get; set; } = 100000;

        /// <summary>
        /// A body stream read before (by an earlier attempt) is rewound before it is sent again.
        /// </summary>
        public static bool ResetStreamPositionBeforeSend { get; set; } = true;
    }
}
