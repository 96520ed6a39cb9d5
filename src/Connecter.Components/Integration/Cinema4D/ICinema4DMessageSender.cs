namespace Connecter.Components.Integration.Cinema4D
{
  /// <summary>
  /// The sender that talks to the Cinema 4D plug-in; its callers use only what every integration
  /// sender has (status and sending).
  /// </summary>
  internal interface ICinema4DMessageSender : IIntegrationMessageSender
  {
  }
}
