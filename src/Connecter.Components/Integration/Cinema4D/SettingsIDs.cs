// Written for the build: the setting keys Cinema4DComponentSettingsProvider reads and writes in
// its own settings section (cast to ushort) and no part holds.
namespace Connecter.Components.Integration.Cinema4D
{
    internal enum SettingsIDs : ushort
    {
        DedicatedExeConfiguration = 1,
        Installations = 2,
        InstalledVersion = 3
    }
}
