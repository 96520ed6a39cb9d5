/*
 * Contract for tracking active integration client sessions and sending messages to them. It raises
 * events when a new session appears or a session stops. It queries sessions, either all of them,
 * per client Guid with options, or by session Guid, with cancellation on each query. It sends a
 * message to a chosen session and expects a typed TCP response result.
 */
namespace Connecter.Components.Integration
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.Threading.Tasks;

  using Connecter.Integration;

  using sybelio;

  internal interface IClientSessionService
  {
    /// <summary>
    /// Triggered when new integration client with the same application Guid was found.
    /// </summary>
    event SingleValueArgsEventHandler<ActiveSessionData> NewSessionAvailable;

    event SingleValueArgsEventHandler<Guid> SessionStopped;

    Task<IReadOnlyList<ActiveSessionData>> GetAllAsync(CancellationToken cancellation);

    Task<IReadOnlyList<ActiveSessionData>> GetClientSessionsAsync(
      Guid clientGuid, GetClientSessionsOptions options, CancellationToken cancellation);

    Task<ActiveSessionData> GetBySessiontGuidAsync(Guid sessionGuid, CancellationToken cancellation);

    Task<SendTcpRequestResponseResult<TResponse>> SendMessageAsync<TResponse>(
      ActiveSessionData session, SendMessageToClientParams prms);
  }
}
