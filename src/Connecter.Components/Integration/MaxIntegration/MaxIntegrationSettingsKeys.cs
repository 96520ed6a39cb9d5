/*
 * Holds ushort settings keys for the dedicated Max instance config and the dev settings.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  internal static class MaxIntegrationSettingsKeys
  {
    public const ushort DedicatedMaxInstanceConfig = 2;
    public const ushort DevSettings = 1000;
  }
}
