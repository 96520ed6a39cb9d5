/*
 * Extra start data for Cinema4DStarter, which shows its dialog whenever an instance is passed.
 */
namespace Connecter.Components.Integration.Cinema4D
{
    class DedicatedCinema4DInstanceStarterAdditionalData : IDedicatedInstanceStarterAdditionalData
    {
        public bool ShowSettingsDialog { get; set; }
    }
}
