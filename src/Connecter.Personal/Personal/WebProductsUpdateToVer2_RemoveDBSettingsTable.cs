/*
 * Web products database step 2. Before dropping the DBSettings table, it reads the
 * show-sample-products value stored there under key '4001' and copies it into the settings
 * manager. The read has to come before the drop, because afterwards the value is gone.
 */
using Connecter.DataAccess;
using sybelio.Diagnostics;
using System;

namespace Connecter.Personal
{
    internal class WebProductsUpdateToVer2_RemoveDBSettingsTable : DatabaseUpdateBase
    {
        private readonly ISettingsManager mSettingsManager;
        private readonly IPersonalWebProductsWorkspace mWorkspace;

        public override int Version { get { return 2; } }

        public WebProductsUpdateToVer2_RemoveDBSettingsTable(ISettingsManager settingsManager, IPersonalWebProductsWorkspace workspace)
        {
            mWorkspace = workspace;
            mSettingsManager = settingsManager;
        }

        protected override bool OnUpdateDatabase(string databaseFullPath)
        {
            // Extract show samples setting
            ExtractShowSampleProductsSetting(databaseFullPath);

            // Remove DBSettings table from db
            DropDbSettingsTable(databaseFullPath);

            return true;
        }

        #region Transfert ShowSamples setting from DBSettings to ConnecterSettings.

        private static readonly string mGetShowSamplesSettingsScript = "SELECT Value FROM DBSettings WHERE Key='4001'";

        /// <summary>
        /// Any exception during the read or the assignment is logged and swallowed. The settings
        /// manager then keeps its previous value, and the table is still dropped by the next step.
        /// </summary>
        private void ExtractShowSampleProductsSetting(string databaseFullPath)
        {
            try
            {
                bool showSampleProducts = SQLiteUtil.ExecuteScalar<bool>(databaseFullPath, mGetShowSamplesSettingsScript, true);
                mSettingsManager.ShowSampleProducts = showSampleProducts;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to get ShowSampleProducts setting value from {0}", databaseFullPath);
            }
        }

        #endregion

        #region Remove DBSettings Table

        private static readonly string mDropDBSettingsTableScript = "DROP TABLE DBSettings";

        /// <summary>
        /// Unlike the extraction, this call has no catch of its own, so a failure propagates out of
        /// OnUpdateDatabase.
        /// </summary>
        private static void DropDbSettingsTable(string databaseFullPath)
        {
            SQLiteUtil.ExecuteNonQuery(databaseFullPath, mDropDBSettingsTableScript);
        }

        #endregion
    }
}
