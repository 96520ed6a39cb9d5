// Written for the build: the receiving side of the workspace IPC, as 013's WorkspaceActionBase
// uses it (Connecter listens while the workspace manager program runs), over named pipes
// (System.IO.Pipes) whose name is the channel ID.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IPC.Contracts;
using sybelio.Diagnostics;

namespace Connecter.IPC
{
    /// <summary>
    /// Accepts the messages sent on one channel, one connection a message, and hands each to the
    /// handler given to Start. A message is answered when its context gets a response, which may be
    /// after the handler has returned; one left unanswered is dropped when the listener is
    /// disposed (the sender then fails).
    /// </summary>
    public class IPCNamedPipeMessageListner : IIPCMessageListner<IIPCAsyncMessageResponse>
    {
        private readonly string mChannelID;
        private readonly CancellationTokenSource mCancellation = new CancellationTokenSource();
        private readonly object mLock = new object();
        private readonly HashSet<NamedPipeServerStream> mPipes = new HashSet<NamedPipeServerStream>();
        private Action<IIPCMessageContext<IIPCAsyncMessageResponse>> mOnMessageReceived;
        private bool mIsDisposed;

        public IPCNamedPipeMessageListner(string channelID)
        {
            if (string.IsNullOrEmpty(channelID))
            {
                throw new ArgumentException("channelID is invalid!");
            }
            mChannelID = channelID;
        }

        /// <summary>
        /// The channel is open when this returns, so a message sent right after is received.
        /// </summary>
        public void Start(Action<IIPCMessageContext<IIPCAsyncMessageResponse>> onMessageReceived)
        {
            if (onMessageReceived == null)
            {
                throw new ArgumentNullException("onMessageReceived");
            }

            NamedPipeServerStream pipe;
            lock (mLock)
            {
                if (mIsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                if (mOnMessageReceived != null)
                {
                    throw new InvalidOperationException("The listener is already started");
                }
                mOnMessageReceived = onMessageReceived;
                pipe = CreatePipe();
            }

            Task.Run(() => ListenAsync(pipe));
        }

        public void Dispose()
        {
            NamedPipeServerStream[] pipes;
            lock (mLock)
            {
                if (mIsDisposed)
                {
                    return;
                }
                mIsDisposed = true;
                pipes = new NamedPipeServerStream[mPipes.Count];
                mPipes.CopyTo(pipes);
                mPipes.Clear();
            }

            mCancellation.Cancel();
            foreach (var pipe in pipes)
            {
                pipe.Dispose();
            }
        }

        /// <summary>
        /// Called under mLock.
        /// </summary>
        private NamedPipeServerStream CreatePipe()
        {
            var pipe = new NamedPipeServerStream(mChannelID, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            mPipes.Add(pipe);
            return pipe;
        }

        private async Task ListenAsync(NamedPipeServerStream pipe)
        {
            while (true)
            {
                try
                {
                    await pipe.WaitForConnectionAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (!IsDisposed())
                    {
                        Log.Error(ex, "IPC listener on {0} stopped", mChannelID);
                        Release(pipe);
                    }
                    return;
                }

                // The next pipe is open before this connection is served, so senders never find
                // the channel closed while the listener runs.
                NamedPipeServerStream next;
                lock (mLock)
                {
                    if (mIsDisposed)
                    {
                        return;
                    }
                    next = CreatePipe();
                }

                _ = ServeAsync(pipe);
                pipe = next;
            }
        }

        private async Task ServeAsync(NamedPipeServerStream pipe)
        {
            var buffer = new byte[1];
            try
            {
                var read = await pipe.ReadAsync(buffer, 0, 1, mCancellation.Token).ConfigureAwait(false);
                if (read != 1)
                {
                    return;
                }

                var context = new MessageContext(buffer[0], mCancellation.Token);
                try
                {
                    mOnMessageReceived(context);
                }
                catch (Exception ex)
                {
                    // Left unanswered: the connection is closed and the sender fails.
                    Log.Error(ex, "Error while handling IPC message {0} on {1}", buffer[0], mChannelID);
                    return;
                }

                var response = await context.Response.ConfigureAwait(false);
                buffer[0] = response.Code;
                await pipe.WriteAsync(buffer, 0, 1, mCancellation.Token).ConfigureAwait(false);
                await pipe.FlushAsync(mCancellation.Token).ConfigureAwait(false);

                // Kept open until the sender has read the response and closed its end.
                await pipe.ReadAsync(buffer, 0, 1, mCancellation.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (!IsDisposed())
                {
                    Log.Error(ex, "Error while serving IPC connection on {0}", mChannelID);
                }
            }
            finally
            {
                Release(pipe);
            }
        }

        private bool IsDisposed()
        {
            lock (mLock)
            {
                return mIsDisposed;
            }
        }

        private void Release(NamedPipeServerStream pipe)
        {
            lock (mLock)
            {
                mPipes.Remove(pipe);
            }
            pipe.Dispose();
        }

        private class MessageContext : IIPCMessageContext<IIPCAsyncMessageResponse>
        {
            private readonly TaskCompletionSource<IIPCAsyncMessageResponse> mResponse = new TaskCompletionSource<IIPCAsyncMessageResponse>();

            public MessageContext(byte message, CancellationToken cancellation)
            {
                Message = message;
                cancellation.Register(() => mResponse.TrySetCanceled());
            }

            public byte Message { get; private set; }

            public Task<IIPCAsyncMessageResponse> Response { get { return mResponse.Task; } }

            public void SetResponce(IIPCAsyncMessageResponse response)
            {
                if (response == null)
                {
                    throw new ArgumentNullException("response");
                }
                mResponse.TrySetResult(response);
            }
        }
    }
}
