/*
 * Adds a shorter SendMessageAsync overload to IIntegrationMessageSender that takes no retry count
 * and passes every other argument through to the interface method unchanged.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    static class IIntegrationMessageSenderExtensions
    {
        public static Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(
            this IIntegrationMessageSender sender,
            IntegrationMessage message,
            ServiceMode serviceMode,
            ResponseWaitingOptions responseWaitingOptions,
            CancellationToken cancellation)
        {
            // The retry count is fixed at 1 here; callers needing a different count call the
            // interface method directly.
            return sender.SendMessageAsync<TResponse>(message, serviceMode, responseWaitingOptions, retriesCount: 1, cancellation: cancellation);
        }
    }
}
