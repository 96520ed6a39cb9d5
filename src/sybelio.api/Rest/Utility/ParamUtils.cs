namespace sybelio.api.Rest.Utility
{
    /// <summary>
    /// Query-parameter names shared by request builders; the pager fills limit and cursor with page
    /// size and absolute offset.
    /// </summary>
    public static class ParamUtils
    {
        #region Public classes

        /// <summary>
        /// URL query parameters
        /// </summary>
        public static class Parameters
        {
            /// <summary>
            /// Max number of results per page (for pagination)
            /// </summary>
            public static readonly string LIMIT = "limit";

            /// <summary>
            /// Absolute result cursor from which to start (for pagination)
            /// </summary>
            public static readonly string CURSOR = "cursor";

            /// <summary>
            /// When responding to a request the server can localise text entries
            /// </summary>
            public static readonly string LOCALE = "locale"; 
        }

        #endregion
    }
}
