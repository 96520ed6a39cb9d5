/*
 * Builds drop script text by passing the item's full file path as format argument 0 to the
 * maya_drop_template resource.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Integration.Properties;

namespace Connecter.Components.Integrations.MayaIntegration
{
    internal static class DropScriptFactory
    {
        public static string CreateDropScriptFileContent(IBaseItem item)
        {
            return string.Format(Resources.maya_drop_template, item.FilePath.FullPath);
        }
    }
}
