// Written for the build: the IPC contract types that 038 (ActionsHelper) and 013 (the workspace
// actions of Connecter.Personal) name and that no part holds. One message is one byte, one
// response is one byte.
using System;

namespace Connecter.IPC.Contracts
{
    /// <summary>
    /// The messages the workspace manager program sends to Connecter.
    /// </summary>
    public static class IPCMessages
    {
        /// <summary>Asks Connecter to shut down (before a workspace is moved).</summary>
        public const byte Close = 1;
        /// <summary>Asks Connecter to put a fresh user database into the new workspace.</summary>
        public const byte ExtractUserDB = 2;
    }

    /// <summary>
    /// A response to one IPC message.
    /// </summary>
    public interface IIPCMessageResponse
    {
        byte Code { get; }
    }

    /// <summary>
    /// A response that the receiving side may give after its handler has returned.
    /// </summary>
    public interface IIPCAsyncMessageResponse : IIPCMessageResponse
    {
    }

    /// <summary>
    /// One received message and the means to answer it.
    /// </summary>
    public interface IIPCMessageContext<TResponse> where TResponse : IIPCMessageResponse
    {
        byte Message { get; }

        /// <summary>Answers the message; only the first answer is sent.</summary>
        void SetResponce(TResponse response);
    }

    /// <summary>
    /// Receives the messages sent on one channel until disposed.
    /// </summary>
    public interface IIPCMessageListner<TResponse> : IDisposable where TResponse : IIPCMessageResponse
    {
        void Start(Action<IIPCMessageContext<TResponse>> onMessageReceived);
    }

    /// <summary>
    /// The responses Connecter gives.
    /// </summary>
    public sealed class IPCMessageResponse : IIPCAsyncMessageResponse
    {
        public static readonly IPCMessageResponse OK = new IPCMessageResponse(1);
        public static readonly IPCMessageResponse Success = new IPCMessageResponse(2);
        public static readonly IPCMessageResponse Fail = new IPCMessageResponse(3);

        private IPCMessageResponse(byte code)
        {
            Code = code;
        }

        public byte Code { get; private set; }

        /// <summary>Returns the response a received code stands for.</summary>
        public static IPCMessageResponse FromCode(byte code)
        {
            if (code == OK.Code) return OK;
            if (code == Success.Code) return Success;
            if (code == Fail.Code) return Fail;
            return new IPCMessageResponse(code);
        }

        public override bool Equals(object obj)
        {
            var other = obj as IIPCMessageResponse;
            return other != null && other.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code;
        }

        public override string ToString()
        {
            return this == OK ? "OK" : this == Success ? "Success" : this == Fail ? "Fail" : "Response " + Code;
        }
    }
}
