/*
 * Stores all parameter sets as one JSON list of ParameterSetSettingEntry under plugin setting
 * index 9. Each set is found by comparing its Guid string. Every save reads the whole list,
 * replaces one entry and writes the whole list back.
 */
using Connecter.Extensibility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer
{
    internal class ParameterSetSettingsProvider
    {
        #region Const fields

        /// <summary>
        /// Every parameter set shares this one setting slot.
        /// </summary>
        private const ushort ParameterSetsSettingIndex = 9;

        private readonly IPluginSettingsProvider mSettingsProvider;

        #endregion

        #region Constructors

        public ParameterSetSettingsProvider(IPluginSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        #endregion

        #region Public methods

        public bool ExistParameterSet(Guid guid)
        {
            List<ParameterSetSettingEntry> entries =
                mSettingsProvider.TryGetListSettingValueJSON<ParameterSetSettingEntry>(ParameterSetsSettingIndex);

            // Matches on guid.ToString(), the same form For stores.
            return entries.Any(e => e.Guid == guid.ToString());
        }

        public void SaveParameterSet(Guid guid, DataSet paramSet)
        {
            List<ParameterSetSettingEntry> entries = GetEntries();
            ParameterSetSettingEntry entry = entries.FirstOrDefault(e => e.Guid == guid.ToString());


            // Only the first matching entry is removed, and the new one is appended, so a saved
            // set moves to the end of the list.
            if (entry != null)
            {
                entries.Remove(entry);
            }

            entry = ParameterSetSettingEntry.For(guid, paramSet);
            entries.Add(entry);

            mSettingsProvider.SetSettingValueJSON(ParameterSetsSettingIndex, entries);
        }

        /// <summary>
        /// Returns null when no entry has this Guid; PBRRenderingSettingsProvider turns that null
        /// into an empty set.
        /// </summary>
        public DataSet GetParameterSet(Guid guid)
        {
            ParameterSetSettingEntry entry = TryGetEntryByGuid(guid);
            if (entry == null)
            {
                return null;
            }

            DataSet paramSet = new DataSet();
            foreach (ParameterDTO p in entry.Parameters)
            {
                // Rebuilds each entry from its stored string value and type, keeping the names as
                // saved.
                paramSet.Set(p.Name, p.Value, p.ValueType);
            }

            return paramSet;
        }

        #endregion

        #region Private methods

        private List<ParameterSetSettingEntry> GetEntries()
        {
            return 
                mSettingsProvider.TryGetListSettingValueJSON<ParameterSetSettingEntry>(ParameterSetsSettingIndex);
        }

        private ParameterSetSettingEntry TryGetEntryByGuid(Guid guid)
        {
            List<ParameterSetSettingEntry> entries = GetEntries();
            return entries.FirstOrDefault(e => e.Guid == guid.ToString());
        }

        #endregion
    }
}
