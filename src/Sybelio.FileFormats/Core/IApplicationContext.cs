/*
 * Holds the temporary-data and plugins-data directory paths that thumbnail readers and preview
 * generators receive through Initialize.
 */
namespace Sybelio.FileFormats.Core
{
	public interface IApplicationContext
	{
		string TemporaryDataDirectory { get; set; }
        string PluginsDataDirectory { get; set; }
	}
}
