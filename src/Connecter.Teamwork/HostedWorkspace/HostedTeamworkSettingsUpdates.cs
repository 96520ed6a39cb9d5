/*
 * Supplies the ordered settings-file updates for the hosted teamwork settings. At present it holds
 * one update, for version 2, which wraps the given provider in a StartupDataSetting and calls its
 * EnctyptData method.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Teamwork.HostedWorkspace
{
    internal class HostedTeamworkSettingsUpdates
    {
        #region Public static methods

        public static IEnumerable<ISettingsUpdate> GetUpdates()
        {
            // A new array is built on each call, so each update object is created fresh.
            return new ISettingsUpdate[] {new HostedTeamworkSettingsUpdates_to_v2()};
        }

        #endregion
    }

    internal class HostedTeamworkSettingsUpdates_to_v2: ISettingsUpdate
    {
        /// <summary>
        /// Marks the file version this update produces.
        /// </summary>
        public int Version
        {
            get { return 2; }
        }

        public void Apply(ISettingsProvider settingsProvider)
        {
            var settingsFile = new StartupDataSetting(settingsProvider);
            settingsFile.EnctyptData();
        }
    }
}
