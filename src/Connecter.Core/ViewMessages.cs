/*
 * Named string keys, one per view that can be asked to show; several values differ from their
 * field names, so code matching on the text must use these values.
 */
namespace Connecter
{
	public class ViewMessages
	{
		public static readonly string ShowWhatsNew = "ShowWhatsNew";
		public static readonly string ShowAboutView = "ShowAboutViewMessage";
		public static readonly string ShowPreferencesView = "ShowApplicationSettingsViewMessage";
		public static readonly string ShowAssetTypesView = "ShowAssetTypesView";
		public static readonly string ShowManageCustomPropertiesView = "ShowManageCustomPropertiesViewMessage";
		public static readonly string ShowWorkspaceManagementView = "ShowWorkspaceManagementViewMessage";
		public static readonly string ShowCreateBrowseWorkspacesView = "ShowCreateBrowseWorkspacesViewMessage";
	}
}
