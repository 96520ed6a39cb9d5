/*
 * Stores one DataSet per guid in a single JSON list setting. Saving reads the whole list, drops
 * the first entry with the same guid string, appends the new entry and writes the list back.
 * Reading returns the matching entry's parameters, or null. Nothing is cached, so each call reads
 * the setting again.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Extensibility;

namespace Connecter.Components.ModelsVisualizer
{
    internal class ParameterSetSettingsProvider
    {
        #region Fields

        /// <summary>
        /// Setting code under which the whole entry list is read and written; reads and writes must
        /// use the same code.
        /// </summary>
        private const ushort ParameterSetSettingCode = 9;

        private readonly IPluginSettingsProvider mSettingsProvider;
        #endregion

        #region Construction & Destruction

        public ParameterSetSettingsProvider(IPluginSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Saves the parameter set in user settings.
        /// </summary>
        /// <param name="guid">The guid.</param>
        /// <param name="paramSet">The parameter set.</param>
        public void SaveParameterSet(System.Guid guid, DataSet paramSet)
        {
            var entries = GetEntries();
            // Only the first entry with this guid is removed, and the new entry is appended, so a
            // re-saved set moves to the end of the list.
            var entryForPlugin = entries.FirstOrDefault(e => e.Guid == guid.ToString());
            if (entryForPlugin != null)
            {
                entries.Remove(entryForPlugin);
            }

            entryForPlugin = ParameterSetSettingEntry.For(guid, paramSet);
            entries.Add(entryForPlugin);

            SaveEntries(entries);
        }

        /// <summary>
        /// Gets the parameter set saved for a plugin.
        /// </summary>
        /// <param name="guid">The guid.</param>
        public DataSet GetParameterSet(System.Guid guid)
        {
            var entry = TryGetEntryByGuid(guid);
            // A guid with no saved entry yields null rather than an empty DataSet.
            if (entry == null)
            {
                return null;
            }

            return entry.Parameters;
        }

        private List<ParameterSetSettingEntry> GetEntries()
        {
            return mSettingsProvider.TryGetListSettingValueJSON<ParameterSetSettingEntry>(ParameterSetSettingCode);
        }

        private void SaveEntries(List<ParameterSetSettingEntry> entries)
        {
            mSettingsProvider.SetSettingValueJSON(ParameterSetSettingCode, entries);
        }

        private ParameterSetSettingEntry TryGetEntryByGuid(System.Guid guid)
        {
            var entries = GetEntries();
            return entries.FirstOrDefault(e => e.Guid == guid.ToString());
        }
        #endregion
    }
}
