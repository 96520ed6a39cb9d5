/*
 * Convenience overloads for IClientSessionService that fill in the arguments a caller leaves out
 * and forward to the full service methods. A missing cancellation token becomes
 * CancellationToken.None, so those calls cannot be cancelled. Missing session options become
 * GetClientSessionsOptions.None. The SendMessageAsync forms wrap the message and token in a
 * SendMessageToClientParams before handing it to the service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.IO;

namespace Connecter.Components.Integration
{
    internal static class IClientSessionServiceExtensions
    {
        /// <summary>
        /// The call resolves to the service's own GetAllAsync(CancellationToken), not back to this
        /// extension, so it does not recurse.
        /// </summary>
        public static Task<IReadOnlyList<ActiveSessionData>> GetAllAsync(this IClientSessionService service)
        {
            return service.GetAllAsync(CancellationToken.None);
        }

        public static Task<IReadOnlyList<ActiveSessionData>> GetClientSessionsAsync(this IClientSessionService service, Guid clientGuid, CancellationToken cancellation)
        {
            return service.GetClientSessionsAsync(clientGuid, GetClientSessionsOptions.None, cancellation);
        }

        public static Task<IReadOnlyList<ActiveSessionData>> GetClientSessionsAsync(this IClientSessionService service, Guid clientGuid, GetClientSessionsOptions options)
        {
            return service.GetClientSessionsAsync(clientGuid, options, CancellationToken.None);
        }

        public static Task<ActiveSessionData> GetBySessiontGuidAsync(this IClientSessionService service, Guid sessionGuid)
        {
            return service.GetBySessiontGuidAsync(sessionGuid, CancellationToken.None);
        }

        public static Task<SendTcpRequestResponseResult<TResponse>> SendMessageAsync<TResponse>(this IClientSessionService service, ActiveSessionData session, object message)
        {
            // Only the message and token are packed into the parameters object; there is no way to
            // pass other options through this overload.
            return service.SendMessageAsync<TResponse>(session, new SendMessageToClientParams (message, CancellationToken.None));
        }
        public static Task<SendTcpRequestResponseResult<TResponse>> SendMessageAsync<TResponse>(this IClientSessionService service, ActiveSessionData session, object message, CancellationToken cancellation)
        {
            return service.SendMessageAsync<TResponse>(session, new SendMessageToClientParams(message, cancellation));
        }
    }
}
