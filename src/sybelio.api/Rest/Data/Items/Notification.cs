namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class that represents a notification.
    /// </summary>
    public class Notification {
        public string message { get; set; }
        /// <summary>
        /// Plain data holder; message stays null, and created and expires stay 0 until assigned.
        /// </summary>
        public int created { get; set; }
        public int expires { get; set; }
    }
}
