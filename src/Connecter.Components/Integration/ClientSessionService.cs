/*
 * Keeps track of client sessions as one file per session in a settings-defined directory, and lets
 * callers list them, check them and send messages to them over TCP. Initialize creates the
 * directory and starts a FileSystemWatcher, so each new file is deserialized and raised as
 * NewSessionAvailable and each deleted file is raised as SessionStopped. Queries re-read and
 * deserialize every file on each call, then filter in memory. A send whose connection fails starts
 * a zero-byte probe, and a failed probe deletes the session file, which the watcher then reports
 * as a stopped session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.Integration;
using Connecter.Extensibility;
using Connecter.Integration;
using Connecter.IO;
using Connecter.IPC;
using Connecter.Threading;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Components.Integration
{
   /// <summary>
   /// The Shared policy makes MEF hand the same instance to both exported contracts, so the watcher
   /// and locks exist once.
   /// </summary>
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(IClientSessionService))]
   [Export(typeof(IApplicationComponent))]
   internal class ClientSessionService : ApplicationComponentBase, IClientSessionService
   {
      #region Fields
      /// <summary>
      /// Passed to the retrying send action as the timeout for each request it sends.
      /// </summary>
      private static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(20);
      /// <summary>
      /// Bounds the zero-byte probe that ValidateSessionAsync uses to test whether a session
      /// endpoint still accepts connections.
      /// </summary>
      private static readonly TimeSpan ValidateSessionsTimeout = TimeSpan.FromSeconds(20);

      private readonly IFileSystem mFileSystem;
      private readonly IIntegrationSettings mIntegrationSettings;

      /// <summary>
      /// Null until Initialize runs and again after ShutDown, so file events are only reported
      /// between those calls.
      /// </summary>
      private FileSystemWatcher mWatcher;
      #endregion Fields

      #region Events
      public event SingleValueArgsEventHandler<ActiveSessionData> NewSessionAvailable;

      public event SingleValueArgsEventHandler<Guid> SessionStopped;
      #endregion Events

      #region Private Properties
      /// <summary>
      /// Read from settings on each access rather than cached.
      /// </summary>
      private DirectoryPath SessionsDirectoryPath => mIntegrationSettings.ClientSessionsDirectoryPath;
      #endregion Private Properties

      #region Constructors
      [ImportingConstructor]
      public ClientSessionService(IFileSystem fileSystem, IIntegrationSettings integrationSettings)
      {
         mFileSystem = fileSystem;
         mIntegrationSettings = integrationSettings;
      }
      #endregion Constructors

      #region Overrides
      public override AppComponentInitResult Initialize()
      {
         // The FileSystemWatcher constructor throws for a directory that does not exist, so the
         // directory is created first.
         mFileSystem.CreateDirectoryIfNotExists(SessionsDirectoryPath);
         mWatcher = new FileSystemWatcher(SessionsDirectoryPath.FullPath);
         mWatcher.Created += OnFileCreatedEventHandler;
         mWatcher.Deleted += OnFileDeletedEventHandler;
         // Events are only raised after this flag is set, which happens after both handlers are
         // attached.
         mWatcher.EnableRaisingEvents = true;
         return AppComponentInitResult.Keep;
      }

      public override void ShutDown()
      {
         // Disposing the watcher stops further Created and Deleted callbacks.
         base.ShutDown();
         if (mWatcher != null)
         {
            mWatcher.Dispose();
            mWatcher = null;
         }
      }

      #endregion Overrides

      #region Publics
      public Task<IReadOnlyList<ActiveSessionData>> GetAllAsync(CancellationToken cancellation)
      {
         // Runs on the thread pool; files that cannot be read or parsed come back as null from
         // TryDeserializeActiveSessionDataAsync and are left out of the result.
         return Task.Run<IReadOnlyList<ActiveSessionData>>(async () =>
         {
            var sessions = new List<ActiveSessionData>();
            // Every top-level file counts as a session file, whatever its name.
            foreach (var filePath in mFileSystem.EnumerateFiles(SessionsDirectoryPath.FullPath, "*", SearchOption.TopDirectoryOnly))
            {
               var session = await TryDeserializeActiveSessionDataAsync(filePath).ConfigureAwait(false);
               if (session != null)
               {
                  sessions.Add(session);
               }
            }

            return sessions;
         });
      }

      public async Task<ActiveSessionData> GetBySessiontGuidAsync(Guid sessionGuid, CancellationToken cancellation)
      {
         var activeSessions = await GetAllAsync(cancellation).ConfigureAwait(false);
         // Returns null when no session file holds the given guid.
         return activeSessions.FirstOrDefault(s => s.SessionGuid == sessionGuid);
      }

      public async Task<IReadOnlyList<ActiveSessionData>> GetClientSessionsAsync(Guid clientGuid, GetClientSessionsOptions options, CancellationToken cancellation)
      {
         var activeSessions = await GetAllAsync(cancellation).ConfigureAwait(false);
         var sessions = activeSessions.Where(s => s.ClientGuid == clientGuid);
         // With None the matches are returned unchecked; any other option probes each match in
         // turn, and the probes are serialized by the validation lock.
         if (options == GetClientSessionsOptions.None)
         {
            return sessions.ToArray();
         }
         var validatedSessions = new List<ActiveSessionData>();
         foreach (var session in sessions)
         {
            var sessionIsValid = await ValidateSessionAsync(session).ConfigureAwait(false);
            if (sessionIsValid)
            {
               validatedSessions.Add(session);
            }
         }
         return validatedSessions;
      }

      public async Task<SendTcpRequestResponseResult<TResponse>> SendMessageAsync<TResponse>(ActiveSessionData session, SendMessageToClientParams prms)
      {
         var request = new RetryingSendTcpRequestResponseMessageActionParams(IntegrationMessage.FromObject(prms.Message), session.MessageFormat, SendTimeout, prms.RetryOptions)
         {
            Encoding = GetEncoding(session, prms),
            ResponseWaitingOptions = prms.WaitingOptions,
            SessionDetails = new ClientSessionDetails(session.ClientGuid, session.SessionGuid)
         };
         var sendingResult = await new RetryingSendTcpRequestResponseMessageAction<TResponse>(CreateTcpSenderForSesion(session), request).ExecuteAsync().ConfigureAwait(false);
         // Only ConnectionFailed leads to a probe, and the result is returned to the caller
         // unchanged either way.
         if (sendingResult.Status == SendTcpRequestResponseStatus.ConnectionFailed)
         {
            ValidateSessionAsync(session);
         }
         return sendingResult;
      }
      #endregion Publics

      #region Private
      /// <summary>
      /// Precedence is the message parameters, then the session, then UTF-8 as the default.
      /// </summary>
      private Encoding GetEncoding(ActiveSessionData session, SendMessageToClientParams prms)
      {
         if (prms.Encoding != null)
         {
            return prms.Encoding;
         }
         if (session.Encoding != null)
         {
            return session.Encoding;
         }
         return Encoding.UTF8;
      }

      private TcpSender CreateTcpSenderForSesion(ActiveSessionData session)
      {
         TcpEndpoint endpoint = null;
         // If the session endpoint is not a TCP endpoint, endpoint stays null and the sender is
         // built with null.
         session.Endpoint.TryGetTcpEndpoint(out endpoint);
         return new TcpSender(endpoint);
      }

      /// <summary>
      /// Only a SocketException from the probe marks the session invalid and deletes its file; any
      /// other exception is logged and the session is still reported as valid.
      /// </summary>
      private async Task<Boolean> ValidateSessionAsync(ActiveSessionData session)
      {
         Boolean isValid = true;
         try
         {
            // One probe runs at a time across all sessions, so checking n sessions can take up to
            // n times ValidateSessionsTimeout.
            using (await mValidateSessionsLock.AcquireLockAsync().ConfigureAwait(false))
            {
               var sender = CreateTcpSenderForSesion(session);
               try
               {
                  await sender.SendAsync(new Byte[0], ValidateSessionsTimeout).ConfigureAwait(false);
               }
               catch (SocketException)
               {
                  isValid = false;
                  UnregisterSession(session.SessionGuid);
               }
            }
         }
         catch (Exception e)
         {
            Log.Error(e, "Error while validating session");
         }
         return isValid;
      }

      private void UnregisterSession(Guid sessionGuid)
      {
         mFileSystem.DeleteFile(GetSessionsFileName(sessionGuid), false);
      }

      private FilePath GetSessionsFileName(Guid sessionGuid)
      {
         // The file name is the guid's default string form with no extension, which
         // OnFileDeletedEventHandler turns back into a guid.
         return SessionsDirectoryPath.GetFilePath(sessionGuid.ToString());
      }

      private void RaiseNewSessionsAvailable(ActiveSessionData sessionData)
      {
         // Copying the delegate first keeps a subscriber that unsubscribes between the null check
         // and the call from causing a null dereference.
         var handler = NewSessionAvailable;
         handler?.Invoke(this, new SingleValueEventArgs<ActiveSessionData>(sessionData));
      }

      private void RaiseSessionStopped(Guid sessionGuid)
      {
         var handler = SessionStopped;
         handler?.Invoke(this, new SingleValueEventArgs<Guid>(sessionGuid));
      }

      private async Task<ActiveSessionData> TryDeserializeActiveSessionDataAsync(String filePath)
      {
         ActiveSessionData sessionData = null;
         // A failed read is logged and yields null, as does a stream that fails to deserialize.
         var readStreamResult = await mFileSystem.TryReadDataToStreamAsync(filePath, 10).ConfigureAwait(false);
         if (readStreamResult.IsSuccessful)
         {
            using (var stream = readStreamResult.Stream)
            {
               try
               {
                  sessionData = ActiveSessionDataSerializer.DeserializerFromStream(readStreamResult.Stream);
               }
               catch (Exception ex)
               {
                  Log.Error(ex, "Error while reading session file {0}", filePath);
               }
            }
         }
         else
         {
            Log.Error(readStreamResult.Exception, "Error while processing new sessions");
         }
         return sessionData;
      }

      /// <summary>
      /// Because the handler is async void, the try block logs errors from reading, parsing or
      /// event subscribers instead of letting them escape.
      /// </summary>
      private async void OnFileCreatedEventHandler(Object sender, FileSystemEventArgs e)
      {
         // Shares a lock with the delete handler, so the two watcher handlers never raise their
         // events at the same time.
         using (await mSessionsLock.AcquireLockAsync().ConfigureAwait(false))
         {
            try
            {
               var sessionData = await TryDeserializeActiveSessionDataAsync(e.FullPath).ConfigureAwait(false);
               if (sessionData != null)
               {
                  RaiseNewSessionsAvailable(sessionData);
               }
            }
            catch (Exception exception)
            {
               Log.Error(exception, "Error while processing new sessions");
            }
         }
      }

      private async void OnFileDeletedEventHandler(Object sender, FileSystemEventArgs e)
      {
         using (await mSessionsLock.AcquireLockAsync().ConfigureAwait(false))
         {
            try
            {
               // Reverses GetSessionsFileName; a deleted file whose name is not a guid throws here
               // and is only logged.
               Guid sessionGuid = StringUtil.ToFilePath(e.FullPath).FileName.NameWithoutExtension.ToGuid();
               RaiseSessionStopped(sessionGuid);
            }
            catch (Exception exception)
            {
               Log.Error(exception, "Error while processing new sessions");
            }
         }
      }

      /// <summary>
      /// Held by the two watcher handlers, while mValidateSessionsLock is held only by probes, so a
      /// long probe does not hold up file event handling.
      /// </summary>
      private readonly AsyncLock mSessionsLock = new AsyncLock();
      private readonly AsyncLock mValidateSessionsLock = new AsyncLock();
      #endregion Private
   }
}
