/*
 * Carries what one TCP request-response exchange needs. The integration message, its format and
 * the request timeout are fixed at construction, while the session ID, encoding, cancellation,
 * session details and response waiting options stay settable. The five shorter constructors all
 * chain to the seven-argument one, using session ID 1, ResponseWaitingOptions.Default,
 * Encoding.UTF8 and CancellationToken.None for whatever they omit.
 */
using Connecter.Integration;
using System;
using System.Text;
using System.Threading;

namespace Connecter.Components.Integration
{
    internal class SendTcpRequestResponseMessageActionParams
    {
        public IntegrationMessage Message { get; private set; }

        public MessageFormat        MessageFormat           { get; private set; }
        public TimeSpan             TcpRequestTimeout       { get; private set; }
        /// <summary>
        /// Set to 1 when a constructor omits it, and nothing checks its range.
        /// </summary>
        public int                  SessionID               { get; set; }
        public Encoding             Encoding                { get; set; }
        public CancellationToken    Cancellation            { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null until it is assigned.
        /// </summary>
        public ClientSessionDetails SessionDetails          { get; set; }

        public ResponseWaitingOptions ResponseWaitingOptions { get; set; }

        public SendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout) : 
            this(message, messageFormat, tcpRequestTimeout, 1, ResponseWaitingOptions.Default, Encoding.UTF8, CancellationToken.None)
        {
        }

        public SendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout, int sessionID, CancellationToken cancellation) : 
            this(message, messageFormat, tcpRequestTimeout, sessionID, ResponseWaitingOptions.Default, Encoding.UTF8, cancellation)
        {
        }

        public SendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout, int sessionID, ResponseWaitingOptions responseWaitingOptions, CancellationToken cancellation) : 
            this(message, messageFormat, tcpRequestTimeout, sessionID, responseWaitingOptions, Encoding.UTF8, cancellation)
        {
        }

        public SendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout, CancellationToken cancellation) : 
            this(message, messageFormat, tcpRequestTimeout, 1, ResponseWaitingOptions.Default, Encoding.UTF8, cancellation)
        {
        }

        /// <summary>
        /// The only shorter overload that takes a caller's encoding; it keeps session 1 and no
        /// cancellation.
        /// </summary>
        public SendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout, ResponseWaitingOptions responseWaitingOptions, Encoding encoding) :
            this(message, messageFormat, tcpRequestTimeout, 1, responseWaitingOptions, encoding, CancellationToken.None)
        {
        }

        public SendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout, int sessionID, ResponseWaitingOptions responseWaitingOptions, Encoding encoding, CancellationToken cancellation) 
        {
            this.Message = message;
            this.MessageFormat = messageFormat;
            this.TcpRequestTimeout = tcpRequestTimeout;
            this.SessionID = sessionID;
            this.Encoding = encoding;
            this.ResponseWaitingOptions = responseWaitingOptions;
            this.Cancellation = cancellation;
        }
    }
}
