/*
 * Settings provider initialized with the name of a component.
 */
namespace Connecter
{
    public interface IComponentSettingsProvider : ISettingsProvider
    {
        void Initialize(string componentName);
    }
}
