namespace Connecter.Components.Integration.Revit
{
  /// <summary>
  /// The sender that talks to the Revit add-in; its callers use only what every integration
  /// sender has (status and sending).
  /// </summary>
  internal interface IRevitMessageSender : IIntegrationMessageSender
  {
  }
}
