/*
 * A flat copy of one DataSet entry: name, string value and type. ParameterSetSettingsProvider
 * stores these as JSON and uses them to rebuild the set.
 */
using Connecter.Common;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer
{
    internal class ParameterDTO
    {
        #region Static methods

        /// <summary>
        /// Creates one DTO per entry, in the order Entries gives them.
        /// </summary>
        internal static ParameterDTO[] CreateForEntries(DataSet paramSet)
        {
            return paramSet.Entries
                .Select(p => new ParameterDTO()
                {
                    Name = p.Name, Value = p.Value, ValueType = p.ValueType })
                .ToArray();
        }

        #endregion

        #region Properties

        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public ParamType ValueType
        {
            get;
            set;
        }

        #endregion
    }
}
