/*
 * Contract for sending integration messages under a given service mode and getting back a typed
 * response result. It exposes an availability status and raises StatusChanged.
 */
namespace Connecter.Components.Integration
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;

  using Connecter;

  internal interface IIntegrationMessageSender
  {
    MessageSenderStatus Status { get; }

    event EventHandler StatusChanged;

    Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(
      IntegrationMessage message, ServiceMode serviceMode, CancellationToken cancellation);

    /// <summary>
    /// This overload adds response-waiting options and a retry count to the basic send.
    /// </summary>
    Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(
      IntegrationMessage message, ServiceMode serviceMode, ResponseWaitingOptions responseWaitingOptions,
      int retriesCount, CancellationToken cancellation);
  }
}
