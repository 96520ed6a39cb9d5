/*
 * One stored record pairing a guid string with its DataSet; ParameterSetSettingsProvider keeps a
 * JSON list of these and matches entries by guid string.
 */
using System;

namespace Connecter.Components.ModelsVisualizer
{
    internal class ParameterSetSettingEntry
    {
        #region Object Creation

        public static ParameterSetSettingEntry For(Guid guid, DataSet paramSet)
        {
            // Guid.ToString() gives the default hyphenated form, the same form the provider
            // compares against when looking entries up.
            return new ParameterSetSettingEntry(guid.ToString(), paramSet);
        }

        #endregion

        #region Construction & Destruction

        public ParameterSetSettingEntry()
        {
        }

        public ParameterSetSettingEntry(string guid, DataSet parameters)
        {
            Guid = guid;
            Parameters = parameters;
        }
        #endregion

        #region Properties

        public string Guid { get; set; }

        public DataSet Parameters { get; set; }
        #endregion
    }
}
