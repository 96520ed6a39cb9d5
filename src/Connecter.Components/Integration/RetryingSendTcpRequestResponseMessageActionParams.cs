/*
 * Adds retry options to the TCP request parameters, and
 * RetryingSendTcpRequestResponseMessageAction reads RetriesCount and RetryInterval from them. When
 * no options are given, RetryOptions.Default is used, and the base constructor fills in session ID
 * 1, default waiting options, UTF-8 and no cancellation.
 */
using Connecter.Integration;
using System;

namespace Connecter.Components.Integration
{
    internal class RetryingSendTcpRequestResponseMessageActionParams : SendTcpRequestResponseMessageActionParams
    {
        public RetryOptions RetryOptions { get; set; }

        public RetryingSendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout) : 
            this(message, messageFormat, tcpRequestTimeout, RetryOptions.Default)
        {
        }

        public RetryingSendTcpRequestResponseMessageActionParams(IntegrationMessage message, MessageFormat messageFormat, TimeSpan tcpRequestTimeout, RetryOptions retryOptions) :
            base(message, messageFormat, tcpRequestTimeout)
        {
            this.RetryOptions = retryOptions;
        }

    }

}
