/*
 * Lists the web products database updates, currently only version 2, and applies them to the web
 * products database file through DatabaseUpdater.ApplyUpdates. Each call builds new update
 * instances bound to the settings manager and workspace it is given.
 */
using Connecter.DataAccess;
using System.Collections.Generic;

namespace Connecter.Personal
{
    internal static class WebProductsUpdates
    {
        public static IEnumerable<IDatabaseUpdate> GetMainDatabaseUpdates(ISettingsManager settingsManager, IPersonalWebProductsWorkspace webProductsWorkspace)
        {
            return new DatabaseUpdateBase[]
            {
                new WebProductsUpdateToVer2_RemoveDBSettingsTable(settingsManager, webProductsWorkspace),
            };
        }

        public static void UpdateMainDatabase(ISettingsManager settingsManager, IPersonalWebProductsWorkspace webProductsWorkspace)
        {
            DatabaseUpdater.ApplyUpdates(webProductsWorkspace.WebProductsDatabasePath.FullPath, GetMainDatabaseUpdates(settingsManager, webProductsWorkspace), true);
        }
    }
}
