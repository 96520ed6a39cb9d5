/*
 * Fixed string keys for view requests. Several values differ from their field names by an added
 * Message suffix, so code matching on the strings must use the values.
 */
namespace Connecter {
    public class ViewMessages {
  
        public static readonly string ShowWhatsNew = "ShowWhatsNew";
        public static readonly string ShowAboutView = "ShowAboutViewMessage";
        public static readonly string ShowApplicationSettingsView = "ShowApplicationSettingsViewMessage";
        public static readonly string ShowWorkspaceManagementView = "ShowWorkspaceManagementViewMessage";
        public static readonly string ShowCreateBrowseWorkspacesView = "ShowCreateBrowseWorkspacesViewMessage";
    }
}
