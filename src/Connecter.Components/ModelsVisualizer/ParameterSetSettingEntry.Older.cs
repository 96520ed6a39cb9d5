/*
 * Pairs a parameter set's Guid, kept as a string, with its entries as DTOs. This is the item type
 * of the JSON list that ParameterSetSettingsProvider stores.
 */
using Connecter.Common;
using System;

namespace Connecter.Components.ModelsVisualizer
{
    internal class ParameterSetSettingEntry
    {
        #region Static methods

        public static ParameterSetSettingEntry For(Guid guid, DataSet paramSet)
        {
            // The string comes from Guid.ToString, the same form the provider compares against.
            return new ParameterSetSettingEntry(guid.ToString(), ParameterDTO.CreateForEntries(paramSet));
        }

        #endregion

        #region Properties

        public string Guid
        {
            get;
            set;
        }

        public ParameterDTO[] Parameters
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Lets an entry be created without arguments and filled through its setters.
        /// </summary>
        public ParameterSetSettingEntry() {}

        public ParameterSetSettingEntry(string guid, ParameterDTO[] parameters)
        {
            Guid = guid;
            Parameters = parameters;
        }

        #endregion
    }
}
