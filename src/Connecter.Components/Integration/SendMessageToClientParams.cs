/*
 * Bundles a message for a client with its text encoding, retry options, response waiting options
 * and cancellation token. Each shorter constructor chains to the full one, filling in a null
 * encoding, ResponseWaitingOptions.Default and CancellationToken.None for what it leaves out.
 * Retry options always start as RetryOptions.Default and can be changed only through the setter
 * afterwards. Message is fixed, while the other settings stay writable.
 */
using System.ComponentModel.Composition;
using System.Text;
using System.Threading;

namespace Connecter.Components.Integration
{
    internal class SendMessageToClientParams
    {
        public object Message { get; private set; }

        public Encoding Encoding { get; set; }

        public RetryOptions RetryOptions { get; set; }

        public ResponseWaitingOptions WaitingOptions { get; set; }

        public CancellationToken Cancellation { get; set; }

        public SendMessageToClientParams(object message) : this(message, null, ResponseWaitingOptions.Default, CancellationToken.None)
        {
        }

        public SendMessageToClientParams(object message, CancellationToken cancellation) : this(message, null, ResponseWaitingOptions.Default, cancellation)
        {
        }
        public SendMessageToClientParams(object message, Encoding encoding) : this(message, encoding, ResponseWaitingOptions.Default, CancellationToken.None)
        {
        }

        public SendMessageToClientParams(object message, Encoding encoding, ResponseWaitingOptions waitingOptions) : this(message, encoding, waitingOptions, CancellationToken.None)
        {
        }

        /// <summary>
        /// Encoding may be null here, because the shorter constructors pass null when none is
        /// given.
        /// </summary>
        public SendMessageToClientParams(object message, Encoding encoding, ResponseWaitingOptions waitingOptions, CancellationToken cancellation)
        {
            this.Message = message;
            this.Encoding = encoding;
            this.WaitingOptions = waitingOptions;
            this.Cancellation = cancellation;
            this.RetryOptions = RetryOptions.Default;
        }
    }


}
