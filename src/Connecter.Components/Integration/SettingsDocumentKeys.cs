/*
 * String keys for the settings document. Most equal their own names through nameof. The studios
 * library key is the exception: it is prefixed, so its value is
 * "PreviewStudiosLibraryDirectoryPath".
 */
namespace Connecter.Components.Integration
{
  internal static class SettingsDocumentKeys
  {
    // Maya Settings
    public const string WorkspaceType = nameof(WorkspaceType);

    // Xml And Json MessagingClasses
    public const string XmlMessagingTcpPort = nameof(XmlMessagingTcpPort);
    public const string JsonMessagingTcpPort = nameof(JsonMessagingTcpPort);

    // Max
    public const string MaxIntegrationVersion = nameof(MaxIntegrationVersion);

    // Studios
    public const string StudiosLibraryDirectoryPath = "Preview" + nameof(StudiosLibraryDirectoryPath);
  }
}
