namespace Connecter.Components.Integration
{
    /// <summary>
    /// Message used to start TCP communication. it does not make sense for this to be a D# message because it is responsible for creating endpoints for sending thoses messages, so there couldn't be a channel to send them on yet.
    /// </summary>
    public class StartTcpCommunication
    {
        public string RequesterID { get; set; }
        public int RequestingProcessID { get; set; }
        public string ID { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Stored as int; nothing here keeps it within the TCP range 0 to 65535.
        /// </summary>
        public int Port { get; set; }
    }
}
