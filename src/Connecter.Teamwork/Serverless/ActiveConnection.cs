using System;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Represents a currently active connection to a serverless workspace.
    /// </summary>
    internal class ActiveConnection
    {
        /// <summary>
        /// Gets ID of the connection.
        /// </summary>
        public long ID { get; private set; }

        /// <summary>
        /// Gets name of the connected user.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets GUID of the connected application.
        /// </summary>
        public string ApplicationGUID { get; private set; }

        /// <summary>
        /// Gets or sets expiration time of the connection.
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// Initializes new instance of <see cref="ActiveConnection"/> class for the data layer.
        /// </summary>
        private ActiveConnection()
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="ActiveConnection"/> class.
        /// </summary>
        /// <param name="userName">Name of the connected user.</param>
        /// <param name="applicationGuid">GUID of the connected application.</param>
        /// <param name="expires">Expiration time of the connection.</param>
        public ActiveConnection(string userName, string applicationGuid, DateTime expires)
        {
            // ID is not set here; it stays zero until the data layer assigns it when the row is
            // stored.
            UserName = userName;
            ApplicationGUID = applicationGuid;
            // Expires is the only property with a public setter, so callers can push the
            // expiration time forward on an existing connection.
            Expires = expires;
        }
    }
} // namespace Connecter.Teamwork.Serverless
