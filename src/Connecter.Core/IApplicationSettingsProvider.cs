/*
 * Settings provider that is initialized with an application data folder.
 */
namespace Connecter
{
    public interface IApplicationSettingsProvider : ISettingsProvider
    {
        void Initialize(string applicationDataDir);
    }
}
