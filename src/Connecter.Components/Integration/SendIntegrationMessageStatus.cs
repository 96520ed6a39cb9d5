namespace Connecter.Components.Integration
{
  internal enum SendIntegrationMessageStatus
  {
    /// <summary>
    /// Value 0, so a default result is distinct from both Failed and Successful.
    /// </summary>
    None,

    /// <summary>
    /// Sending/waiting for response failed.
    /// </summary>
    Failed,

    /// <summary>
    /// First try: request has been successfully sent and respond has been received within specified timeout.
    /// Second try: request has been successfully sent. In this case no waiting for response is performed.
    /// </summary>
    Successful,
    ServiceUnavailable,
  }
}
