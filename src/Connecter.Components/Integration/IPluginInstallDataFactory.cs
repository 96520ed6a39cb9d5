/*
 * Builds PluginData either for the running version or from the raw bytes of a package archive.
 */
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
	internal interface IPluginInstallDataFactory
	{
		PluginData CreatePluginDataForCurrentVersion();
		Task<PluginData> CreatePluginDataFromPackageArchiveAsync(byte[] archiveFileBytes);
	}
}
