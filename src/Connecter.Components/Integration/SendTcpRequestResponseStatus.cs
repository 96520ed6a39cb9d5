namespace Connecter.Components.Integration
{
  internal enum SendTcpRequestResponseStatus
  {
    /// <summary>
    /// Request has been successfully sent and respond has been received within specified timeout.
    /// </summary>
    Successful,
    ReceivedError,

    /// <summary>
    /// TCP Connection failed.
    /// </summary>
    ConnectionFailed,
    /// <summary>
    /// Connected and sent, but no response arrived within the timeout.
    /// </summary>
    WaitingForResponseTimeout,
  }
}
