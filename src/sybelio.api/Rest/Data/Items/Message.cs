namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class that represents a message.
    /// </summary>
    public class Message {
        public string text { get; set; }
        /// <summary>
        /// Plain data holder; text stays null and created stays 0 until assigned.
        /// </summary>
        public int created { get; set; }
    }
}
