/*
 * Tool that opens the active workspace's cache database file in Explorer, and does nothing when no
 * workspace is active.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;

namespace Connecter.Components.LocateCachesTool
{
	internal class LocateCacheDatabaseTool : ToolPluginBase
	{
		private readonly ISettingsManager mSettingsManager;

		[ImportingConstructor]
		public LocateCacheDatabaseTool(ISettingsManager settingsManager)
			: base("(INT) Locate cache database", PluginAvailability.Enabled)
		{
			mSettingsManager = settingsManager;
		}

		public override void Run()
		{
			if (mSettingsManager.ActiveWorkspace != null)
			{
				WindowsUtils.OpenFileInExplorer(
					mSettingsManager.ActiveWorkspace.CacheDatabasePath.FullPath);
			}
		}
	}
}
