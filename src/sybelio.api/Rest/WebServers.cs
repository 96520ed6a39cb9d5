namespace sybelio.api.Rest {
    /// <summary>
    /// Utility class that wraps all single name domains the restapi uses for communication.
    /// </summary>
    public static class WebServers {
        /// <summary>
        /// Stores the primary store domain.
        /// </summary>
        public static readonly string DC = "store.example";
        /// <summary>
        /// Stores the secondary store domain.
        /// </summary>
        public static readonly string CGC = "marketplace.example";
    }
}
