/*
 * Settings provider with an Initialize method that takes a plugin name.
 */
namespace Connecter.Extensibility
{
	public interface IPluginSettingsProvider : ISettingsProvider
	{
	    void Initialize(string pluginName);
	}
}
