/*
 * Stores catalogger settings and whether the info dialog appears when the tool starts.
 */
using Connecter.IO;

namespace Connecter.Components.ImageItemsCatalogger
{
	public interface IImageItemsCataloggerSettingsProvider
	{
		bool ShowInfoDialogWhenStartingTool { get; set; }
		ImageItemsCataloggerSettings Settings { get; set; }
	}
}
